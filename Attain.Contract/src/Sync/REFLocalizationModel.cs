/*
 * One localized text, where InternalRef names the text, Language picks the language and Value
 * holds the wording.
 */
namespace Attain.Contract.Sync
{
    public class REFLocalizationModel
    {
        public int Id { get; set; }

        public string InternalRef { get; set; }
        public string Language { get; set; }
        public string Value { get; set; }
    }
}
