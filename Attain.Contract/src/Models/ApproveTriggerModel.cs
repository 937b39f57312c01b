/*
 * Names a trigger and one string parameter for it.
 */
namespace Attain.Contract.Models
{
    public class ApproveTriggerModel
    {
        public string Trigger { get; set; }
        public string Parameter { get; set; }
    }
}
