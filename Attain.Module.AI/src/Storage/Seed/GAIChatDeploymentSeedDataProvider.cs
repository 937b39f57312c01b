/*
 * Supplies the fixed list of model deployment rows that seeding writes to the GAIChatDeployment
 * table. Each row has an explicit Id, host, deployment name, key, Active and Preview flags, and a
 * DeploymentType, and the base is given e => e.Id as its key selector. RequiresIdentityInsert is
 * true because the Ids are written into an identity column, so the values listed here are the ones
 * stored. The default chat setting names deployment gpt-4.1, which is the Name of row 7.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Entities;
using Attain.Module.AI.Storage;
using Attain.Contract.Enums;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Attain.Module.AI.Storage.Seed
{
    /// <summary>
    /// Seeds the GAIChatDeployment table with initial deployment configurations.
    /// </summary>
    [Export(typeof(ISeedDataProvider))]
    public class GAIChatDeploymentSeedDataProvider : SeedDataProviderBase<GAIChatDeployment>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GAIChatDeploymentSeedDataProvider"/> class.
        /// </summary>
        public GAIChatDeploymentSeedDataProvider() : base(e => e.Id)
        {
        }

        /// <summary>
        /// GAIChatDeployment has an identity column (Id is marked as [Key], not [ExplicitKey]),
        /// so identity insert is needed to preserve explicit IDs from the seed data.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        /// <summary>
        /// Gets the list of deployment entities to seed.
        /// </summary>
        /// <returns>The list of deployment entities.</returns>
        public override IList<SeedItem<GAIChatDeployment>> GetEntities()
        {
            // Twelve rows: ten Text deployments, one Realtime (Id 11) and one Transcription (Id
            // 12). Names are not unique: Ids 4 and 6 both use gpt-4.1-pool-1 on different hosts,
            // so only the Id tells them apart. Ids 7 through 10 share one host and key and differ
            // only in name, and Ids 3, 11 and 12 also share one host and key. Preview is true only
            // for Ids 1, 2, 3, 11 and 12.
            return new List<SeedItem<GAIChatDeployment>>()
                .New(new GAIChatDeployment
                {
                    Id = 1,
                    Host = "https://openai-centralus.example/",
                    Name = "gpt-5-chat-pool-1",
                    APIKey = "{api-key-1}",
                    Active = true,
                    Preview = true,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 2,
                    Host = "https://openai-swedencentral.example/",
                    Name = "gpt-5-chat-pool-2",
                    APIKey = "{api-key-2}",
                    Active = true,
                    Preview = true,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 3,
                    Host = "https://openai-secondary.example/",
                    Name = "gpt-5.1-chat-pool-1",
                    APIKey = "{api-key-3}",
                    Active = true,
                    Preview = true,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 4,
                    Host = "https://openai-tertiary.example/",
                    Name = "gpt-4.1-pool-1",
                    APIKey = "{api-key-4}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 5,
                    Host = "https://openai-eastus2.example/",
                    Name = "gpt-5-chat",
                    APIKey = "{api-key-5}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 6,
                    Host = "https://openai-westus3.example/",
                    Name = "gpt-4.1-pool-1",
                    APIKey = "{api-key-6}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 7,
                    Host = "https://openai-primary.example/",
                    Name = "gpt-4.1",
                    APIKey = "{api-key-7}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 8,
                    Host = "https://openai-primary.example/",
                    Name = "gpt-4.1-2",
                    APIKey = "{api-key-7}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 9,
                    Host = "https://openai-primary.example/",
                    Name = "gpt-4.1-3",
                    APIKey = "{api-key-7}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 10,
                    Host = "https://openai-primary.example/",
                    Name = "gpt-4.1-4",
                    APIKey = "{api-key-7}",
                    Active = true,
                    Preview = false,
                    Type = DeploymentType.Text
                })
                .New(new GAIChatDeployment
                {
                    Id = 11,
                    Host = "https://openai-secondary.example/",
                    Name = "gpt-realtime-2.1",
                    APIKey = "{api-key-3}",
                    Active = true,
                    Preview = true,
                    Type = DeploymentType.Realtime
                })
                .New(new GAIChatDeployment
                {
                    Id = 12,
                    Host = "https://openai-secondary.example/",
                    Name = "gpt-4o-transcribe-1",
                    APIKey = "{api-key-3}",
                    Active = true,
                    Preview = true,
                    Type = DeploymentType.Transcription
                });
        }
    }
}
