/*
 * An administrator's test push: the kind ("notification" or "refresh"), the target ("browser" or
 * "account"), the browser's token, and an optional title and body.
 */
namespace Attain.Contract.Models
{
    public class PushTestRequestModel
    {
        public string Kind { get; set; }
        public string Target { get; set; }
        public string Token { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
