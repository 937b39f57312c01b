/*
 * Declares template lookups: email and push template references chosen by event type, a step that
 * takes action data and a template reference to a key-value pair of strings, and the achievement
 * summary templates.
 */
namespace Attain.Core.Contract.Utility
{
    using Attain.Contract.Models;

    public interface ITemplateUtilityService : IUtilityService, IServiceWithCache
    {
        // email
        string GetEmailTemplateRef(string eventType);
        string GetPushTemplateRef(string eventType);
        KeyValuePair<string, string> GetOutput(string actionData, string templateRef);

        // ach summary
        ICollection<TemplateModel> GetAchSummaryTemplates();
    }
}
