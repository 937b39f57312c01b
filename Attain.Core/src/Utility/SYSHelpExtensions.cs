/*
 * Maps help storage entities to their contract models by copying fields one to one: help text
 * records become content models, and help resources, which carry binary data with a MIME type and
 * size, become resource models.
 */
using Attain.Contract.Models;

namespace Attain.Storage.Entities
{
    public static class SYSHelpExtensions
    {
        public static HelpContentModel ToContentModel(this SYSHelp help)
            => new HelpContentModel
            {
                Id = help.Id,
                InternalRef = help.InternalRef,
                Content = help.Content,
                Format = help.Format,
            };

        public static HelpResourceModel ToModel(this SYSHelpResource resource)
            => new HelpResourceModel
            {
                Id = resource.Id,
                InternalRef = resource.InternalRef,
                MimeType = resource.MimeType,
                Data = resource.Data,
                Size = resource.Size,
            };
    }
}
