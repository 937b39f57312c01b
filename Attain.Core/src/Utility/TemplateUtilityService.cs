/*
 * Maps event type names to email and push template references, fills stored templates from JSON
 * action data, and builds a fixed catalogue of achievement-summary templates with their sections.
 * GetOutput finds the template row by its internal reference and parses the action data into a
 * dictionary. It renders a "ChangesList" entry as HTML list items in the content and puts every
 * other entry as plain text into both header and content. When no row matches, the raw action data
 * becomes the content and the header stays empty. GetAchSummaryTemplates joins three hardcoded
 * templates to twelve hardcoded sections through a list of id pairs.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net;

namespace Attain.Core.Utility;

[ServiceExport(typeof(ITemplateUtilityService), typeof(IUtilityService))]
public class TemplateUtilityService(CoreDependencies coreDependencies) : UtilityService(coreDependencies), ITemplateUtilityService
{
    /// <summary>
    /// Comparison is exact and case-sensitive, so "Ach-Updated" or a null event type falls through
    /// to the empty string, which callers must treat as no template.
    /// </summary>
    public string GetEmailTemplateRef(string eventType)
    {
        if (eventType == "ach-updated") return "Ach-Updated";
        if (eventType == "note-added") return "Note-Created-By-Anyone-Else";
        if (eventType == "note-updated") return "Note-Updated-By-Anyone-Else";
        if (eventType == "ach-summary-generated") return "Your-Achievement-Summary";
        if (eventType == "users-provisioned") return "Etl-Individuals";
        if (eventType == "ach-summary-report") return "Ach-Summary-Report";
        if (eventType == "support-ticket-created") return "Support-Ticket-Created";
        if (eventType == "password-reset-requested") return "Password-Reset-Link";
        if (eventType == "password-reset-confirmation") return "Password-Reset-Done";

        return "";
    }

    /// <summary>
    /// Covers the same nine event types as GetEmailTemplateRef, each mapped to that email reference
    /// plus a "-Plain" suffix; anything else also yields "".
    /// </summary>
    public string GetPushTemplateRef(string eventType)
    {
        if (eventType == "ach-updated") return "Ach-Updated-Plain";
        if (eventType == "note-added") return "Note-Created-By-Anyone-Else-Plain";
        if (eventType == "note-updated") return "Note-Updated-By-Anyone-Else-Plain";
        if (eventType == "ach-summary-generated") return "Your-Achievement-Summary-Plain";
        if (eventType == "users-provisioned") return "Etl-Individuals-Plain";
        if (eventType == "ach-summary-report") return "Ach-Summary-Report-Plain";
        if (eventType == "support-ticket-created") return "Support-Ticket-Created-Plain";
        if (eventType == "password-reset-requested") return "Password-Reset-Link-Plain";
        if (eventType == "password-reset-confirmation") return "Password-Reset-Done-Plain";

        return "";
    }


    /// <summary>
    /// The returned pair carries the filled header as Key and the filled content as Value; with
    /// several rows sharing an InternalRef, FirstOrDefault takes whichever the query returns first.
    /// </summary>
    public KeyValuePair<string, string> GetOutput(string actionData, string templateRef)
    {
        var template = Db.Set<REFTemplate>().FirstOrDefault(x => x.InternalRef == templateRef);
        string headerString = "";
        string contentString = "";

        if (template != null)
        {
            //Assume actionData is a jsonified Dictionary<string, object> representing different components to include in the template
            var templateComponents = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(actionData);

            // A second dictionary is built because the ChangesList entry must be swapped for a
            // typed list, and the source dictionary cannot be changed while its keys are being
            // enumerated.
            Dictionary<string, dynamic> newTemplateComponents = new Dictionary<string, dynamic>();
            foreach (string key in templateComponents.Keys)
            {
                if (key == "ChangesList")
                {
                    // ToString on the parsed JSON value gives indented JSON text; its line breaks
                    // and tabs are removed before it is parsed again as change records, so later
                    // code can read FieldTitle, OldValue, NewValue and ShowNewValue.
                    string templateComponent = templateComponents[key].ToString();
                    templateComponent = templateComponent.Replace("\r", "").Replace("\n", "").Replace("\t", "");
                    newTemplateComponents.Add(key, JsonConvert.DeserializeObject<List<UpdateChangeModel>>(templateComponent));
                }
                else
                {
                    newTemplateComponents.Add(key, templateComponents[key]);
                }
            }

            headerString = template.Header;
            // {SiteName} is filled before the component loop, so a component that is itself named
            // SiteName has no placeholder left to replace in the header.
            if (template.Header.Contains("{SiteName}"))
            {
                // Takes the Title of the first organization row, falling back to "(unknown site)"
                // when the table is empty or that title is null.
                var siteName = Db.Set<COROrg>().FirstOrDefault()?.Title ?? "(unknown site)";
                headerString = template.Header.Replace("{SiteName}", siteName);
            }

            contentString = template.Content;

            // Each key replaces every "{key}" occurrence; keys without a matching placeholder
            // change nothing, and placeholders without a matching key stay in the output as
            // written.
            foreach (string key in newTemplateComponents.Keys)
            {
                if (key == "ChangesList")
                {
                    string changesListHtmlStr = "";
                    // Example: a change with FieldTitle "Status", OldValue "Open" and ShowNewValue
                    // false renders as <li class="spChangesLi"><b>Status</b>: Open</li>; all
                    // change fields are HTML-encoded before insertion.
                    foreach(var change in newTemplateComponents[key])
                    {
                        if (change.ShowNewValue)
                        {
                            changesListHtmlStr += string.Format("<li class=\"spChangesLi\"><b>{0}</b>: {1} updated from {2} to {3}</li>", HtmlEncodeValue(change.FieldTitle), HtmlEncodeValue(change.FieldTitle), HtmlEncodeValue(change.OldValue), HtmlEncodeValue(change.NewValue));
                        } else {
                            changesListHtmlStr += string.Format("<li class=\"spChangesLi\"><b>{0}</b>: {1}</li>", HtmlEncodeValue(change.FieldTitle), HtmlEncodeValue(change.OldValue));
                        }
                        
                    }
                    // The change list is only put into the content; a {ChangesList} placeholder in
                    // the header is left untouched.
                    contentString = contentString.Replace("{" + key + "}", changesListHtmlStr);
                }
                else
                {
                    // A null component becomes an empty string, so its placeholder disappears from
                    // both header and content instead of being left in place.
                    headerString = headerString.Replace("{" + key + "}", (newTemplateComponents[key] == null) ? "" : Convert.ToString(newTemplateComponents[key]));
                    contentString = contentString.Replace("{" + key + "}", (newTemplateComponents[key] == null) ? "" : Convert.ToString(newTemplateComponents[key]));
                }
            }
        } else
        {
        // Without a template row, the header stays "" and the action data is passed through as the
        // content without being parsed.
        contentString = actionData;
        }

        return new KeyValuePair<string, string>(headerString, contentString);
    }


    private static string HtmlEncodeValue(object value)
    {
        // Convert.ToString turns a null value into "", and WebUtility.HtmlEncode escapes
        // characters such as <, > and &, so change values cannot add markup to the list items.
        return WebUtility.HtmlEncode(Convert.ToString(value)) ?? "";
    }


    /// <summary>
    /// Fresh objects are built on every call, so callers get their own copies and changing them
    /// does not affect later calls. Example: template 1 links to sections 1, 2, 4 and 5, so it gets
    /// "Summary For You", "Summary For Your Direct Reports", "Achievements Critical For You" and
    /// "Achievements Critical For Your Direct Reports".
    /// </summary>
    public ICollection<TemplateModel> GetAchSummaryTemplates()
    {
        ICollection<TemplateSectionModel> sections = GetAchSummaryTemplateSections();
        ICollection<KeyValuePair<int, int>> links = GetAchSummaryTemplateToSectionLinks();
        List<TemplateModel> result = [
            new() {
                Id = 1,
                InternalRef = "critical-items",
                Title = "Critical Items"
            },
            new() {
                Id = 2,
                InternalRef = "active-items",
                Title = "Active Items"
            },
            new() {
                Id = 3,
                InternalRef = "ach-summary",
                Title = "Achievement Summary"
            }
        ];
        foreach (TemplateModel tmpl in result)
        {
            IEnumerable<int> sectionIds = links.Where(y => y.Key == tmpl.Id).Select(y => y.Value);
            // Sections keep their catalogue order, not the order of the link pairs, and a link to
            // a section id that is absent from the catalogue is ignored.
            IEnumerable<TemplateSectionModel> tmplSections = sections.Where(x => sectionIds.Contains(x.Id));
            // Copying into a new collection runs the lazy filter now, so each template's Sections
            // is fixed and does not depend on the loop variables.
            tmpl.Sections = [.. tmplSections];
        }
        return result;
    }


    /// <summary>
    /// Section ids 1 to 12 must match the second number of the pairs in
    /// GetAchSummaryTemplateToSectionLinks, or the section is attached to no template.
    /// </summary>
    private ICollection<TemplateSectionModel> GetAchSummaryTemplateSections()
    {
        return [
            new() {
                Id = 1,
                InternalRef = "summary-for-you",
                Title = "Summary For You"
            },
            new() {
                Id = 2,
                InternalRef = "summary-for-your-direct-reports",
                Title = "Summary For Your Direct Reports"
            },
            new() {
                Id = 3,
                InternalRef = "summary-for-people-supporting-you",
                Title = "Summary For People Supporting You"
            },
            new() {
                Id = 4,
                InternalRef = "ach-critical-for-you",
                Title = "Achievements Critical For You"
            },
            new() {
                Id = 5,
                InternalRef = "ach-critical-for-your-direct-reports",
                Title = "Achievements Critical For Your Direct Reports"
            },
            new() {
                Id = 6,
                InternalRef = "ach-open-or-c7d-for-you",
                Title = "Achievements Open Or Closed In Last 7 Days For You"
            },
            new() {
                Id = 7,
                InternalRef = "ach-open-or-c7d-for-your-direct-reports",
                Title = "Achievements Open Or Closed In Last 7 Days For Your Direct Reports"
            },
            new() {
                Id = 8,
                InternalRef = "ach-open-or-c7d-for-people-supporting-you",
                Title = "Achievements Open Or Closed In Last 7 Days For People Supporting You"
            },
            new() {
                Id = 9,
                InternalRef = "ach-your-open",
                Title = "Your Open Achievements"
            },
            new() {
                Id = 10,
                InternalRef = "ach-1degree-warning-critical",
                Title = "Critical and Warning Achievements 1 Degree From You"
            },
            new() {
                Id = 11,
                InternalRef = "ach-1degree-closed14d",
                Title = "Closed Achievements in the last 14 days 1 Degree From You"
            },
            new() {
                Id = 12,
                InternalRef = "ach-dir-rep-no-open",
                Title = "Direct Reports with No Open Achievements and deactivated in the last 14 days"
            }
        ];
    }


    /// <summary>
    /// Each pair is (template id, section id), which gives 14 pairs: template 1 gets four sections,
    /// template 2 gets six and template 3 gets four. Sections 1 and 2 are shared by templates 1 and
    /// 2.
    /// </summary>
    private ICollection<KeyValuePair<int, int>> GetAchSummaryTemplateToSectionLinks()
    {
        return [
            new(1, 1),
            new(1, 2),
            new(1, 4),
            new(1, 5),
            new(2, 1),
            new(2, 2),
            new(2, 3),
            new(2, 6),
            new(2, 7),
            new(2, 8),
            new(3, 9),
            new(3, 10),
            new(3, 11),
            new(3, 12)
        ];
    }
}
