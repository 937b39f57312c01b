/*
 * Holds fetch service options: a force flag, a tool path, a proxy, and a user and key, none of
 * them defaulted.
 */
namespace Attain.Contract
{
    public class WebFetchServiceSettings
    {
        public bool Force { get; set; }
        public string ToolPath { get; set; }
        public string Proxy { get; set; }
        public string User { get; set; }
        public string Key { get; set; }
    }
}
