/*
 * Serves help text for the achievement-set status screen: inline help snippets and one view-level
 * help entry keyed by fixed strings, plus help content and resources loaded by id from the
 * database. Get builds the combined model only for the exact prefix key. It gathers inline entries
 * through GetInlineHelp, which maps each fixed key to a help row id via MakeInlineContent and
 * loads that row with MakeContent. The async methods wrap the synchronous ones with
 * Task.FromResult, so the database work runs on the caller's thread before the task is returned.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;
using Attain.Storage.Entities;



using Attain.Contract;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IHelpUtilityService), typeof(IUtilityService))]
    public class HelpUtilityService : UtilityService, IHelpUtilityService
    {
        #region ctor(s)

          public HelpUtilityService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
          }

        #endregion ctor(s)

        #region Inline Constants

        // Keys for inline help
        private const string AchSetStatusPrefix = "ach-set-status*";
        /// <summary>
        /// Each inline key starts with the shared prefix, which is how GetInlineHelp's StartsWith
        /// check picks them up as a group.
        /// </summary>
        private const string AchSetStatusNoteOpenCritical = AchSetStatusPrefix  + "note-open-critical";
        private const string AchSetStatusCompleteClosedAchieved = AchSetStatusPrefix + "complete-closed-achieved";
        private const string AchSetStatusNoExpectedIndicatorsClosedAchieved = AchSetStatusPrefix + "no-expected-indicators-closed-achieved";

        // Keys for view help
        private const string AchSetStatusViewHelp = AchSetStatusPrefix + "view-help";

        #endregion Inline Constants

        #region IHelpUtilityService impl.

        public async Task<HelpModel> GetAsync(string key)
        {
            return await Task.FromResult(Get(key));
        }

        [LogBefore("get the help for key '{key}'")]
        public HelpModel Get(string key)
        {
            HelpModel model = null;

            // Only the exact prefix string yields a populated model. Any other key, including the
            // longer inline keys, yields an empty HelpModel rather than null.
            if (key == AchSetStatusPrefix)
            {
                // ToDictionary throws on duplicate keys, so each inline key and view name must be
                // distinct; the three inline keys here are.
                model = new HelpModel()
                {
                    InlinesHelp = GetInlineHelp(AchSetStatusPrefix).ToDictionary(k => k.InlineRef),
                    ViewsHelp = new List<ViewHelpModel>(
                    ) { MakeViewHelp(AchSetStatusViewHelp) }.ToDictionary(k => k.ViewName)
                };
            }
            else
            {
                model = new HelpModel();
            }

            return model;
        }

        public async Task<HelpContentModel> GetContentAsync(int id, bool mobile)
        {
            return await Task.FromResult(GetContent(id, mobile));
        }

        [LogBefore("get the help content for id: #{id}")]
        public HelpContentModel GetContent(int id, bool mobile)
        {
            // MakeContent returns null when no help row has this id; callers then receive an empty
            // model instead.
            return MakeContent(id, mobile) ?? new HelpContentModel();
        }

        public async Task<HelpResourceModel> GetResourceAsync(int id)
        {
            return await Task.FromResult(GetResource(id));
        }

        [LogBefore("get the help resource for id: #{id}")]
        public HelpResourceModel GetResource(int id)
        {
            var resource = Db.Set<SYSHelpResource>().FirstOrDefault(r => r.Id == id);
            // A missing resource id likewise yields an empty model rather than null.
            if (resource == null) return new HelpResourceModel();
            return resource.ToModel();
        }

        [LogBefore("get the inline help for pattern '{pattern}'")]
        public ICollection<InlineHelpModel> GetInlineHelp(string pattern)
        {
            var list = new List<InlineHelpModel>();

            // Any pattern starting with the prefix, even one naming a single inline key, returns
            // all three entries. A null pattern or any other pattern gives an empty list.
            if (pattern?.StartsWith(AchSetStatusPrefix) == true)
            {
                list.Add(MakeInlineContent(AchSetStatusNoteOpenCritical));
                list.Add(MakeInlineContent(AchSetStatusCompleteClosedAchieved));
                list.Add(MakeInlineContent(AchSetStatusNoExpectedIndicatorsClosedAchieved));
            }

            return list;
        }

        #endregion IHelpUtilityService impl.

        #region Factory Methods

        /// <summary>
        /// Content is loaded with mobile left false, so inline help always keeps its original
        /// markup.
        /// </summary>
        private InlineHelpModel CreateInlineHelp(string key, int id)
        {
            return new InlineHelpModel()
            {
                Icon = "inlinehelp",
                InlineRef = key,
                Content = MakeContent(id)
            };
        }

        /// <summary>
        /// Maps each inline key to its help row id: 1, 2 and 4. An unknown key returns null.
        /// </summary>
        private InlineHelpModel MakeInlineContent(string key)
        {
            switch (key)
            {
                case AchSetStatusNoteOpenCritical:
                    return CreateInlineHelp(key, 1);
                case AchSetStatusCompleteClosedAchieved:
                    return CreateInlineHelp(key, 2);
                case AchSetStatusNoExpectedIndicatorsClosedAchieved:
                    return CreateInlineHelp(key, 4);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The status view's help points to help row 3.
        /// </summary>
        private ViewHelpModel MakeViewHelp(string key)
        {
            if (key == AchSetStatusViewHelp)
            {
                return new ViewHelpModel()
                {
                    ViewName = "ach-set-status", 
                    HelpId = 3
                };
            }
            return null;
        }

        private HelpContentModel MakeContent(int id, bool mobile = false)
        {
            // When no row has this id, model stays null and is returned as null.
            var entity = Db.Set<SYSHelp>().FirstOrDefault(h => h.Id == id);
            var model = entity?.ToContentModel();
            if (mobile)
            {
                // Only the row with this InternalRef is converted for mobile. <b> and </b> become
                // ** markers, then the non-greedy pattern strips every remaining tag, so "<p>Tap
                // <b>Save</b></p>" becomes "Tap **Save**". Without the Singleline option the
                // pattern does not cross line breaks, so a tag split over lines stays.
                if (model?.InternalRef == "view-help*ach-status")
                {
                    model.Content = Regex.Replace(model.Content.Replace("<b>", "**").Replace("</b>", "**"), "<.*?>", 
                        String.Empty);
                }
            }
            return model;
        }



        #endregion Factory Methods
    }
}
