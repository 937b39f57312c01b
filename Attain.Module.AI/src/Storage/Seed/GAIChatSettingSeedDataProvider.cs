/*
 * Supplies the default GAIChatSetting row to seeding. The row is keyed by Id and inserted with its
 * explicit Id because the table's key is an identity column.
 */
using System.Collections.Generic;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Entities;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Attain.Module.AI.Storage.Seed
{
    /// <summary>
    /// Seeds the GAIChatSetting table with default chat settings.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class GAIChatSettingSeedDataProvider : SeedDataProviderBase<GAIChatSetting>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GAIChatSettingSeedDataProvider"/> class.
        /// </summary>
        public GAIChatSettingSeedDataProvider() : base(e => e.Id)
        {
        }

        /// <summary>
        /// GAIChatSetting has an identity column (Id is marked as [Key], not [ExplicitKey]),
        /// so identity insert is needed to preserve explicit IDs from the seed data.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        /// <summary>
        /// Gets the list of chat setting entities to seed.
        /// </summary>
        public override IList<SeedItem<GAIChatSetting>> GetEntities()
        {
            // Only Title, Deployment, Model and SystemMessage are set. Every sampling, output,
            // tool and converter field stays null, and so does LogitBiases, even though it is not
            // declared nullable. Deployment gpt-4.1 is the Name of seeded deployment 7.
            return new List<SeedItem<GAIChatSetting>>()
                .New(new GAIChatSetting
                {
                    Id = 1,
                    Title = "Default Chat Settings",
                    Deployment = "gpt-4.1",  // Default to GPT-4.1
                    Model = "gpt-4.1",
                    SystemMessage = "You are a helpful AI assistant integrated into the ATTAIN system. You can help users with various tasks and have access to tools when needed.",
                });
        }
    }
}
