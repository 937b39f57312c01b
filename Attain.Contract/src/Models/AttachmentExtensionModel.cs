/*
 * Wraps one value under a lowercase "value" property; the generic form accepts only reference
 * types.
 */
namespace Attain.Contract.Models
{
    public class AttachmentExtensionModel<TData>
        where TData: class
    {
        public TData value { get; set; }
    }

    /// <summary>
    /// Closed forms of the wrapper for object values and for string values.
    /// </summary>
    public class AttachmentExtensionModel: AttachmentExtensionModel<object>
    {

    }

    public class AttachmentExtensionJsonModel: AttachmentExtensionModel<string>
    {
    }

}
