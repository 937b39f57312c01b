/*
 * One reference setting: an InternalRef key, a title, the value as text and a SettingDataType
 * telling how to read that text.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Sync
{
    public class REFSettingModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public string Value { get; set; }
        public SettingDataType DataType { get; set; }
    }
}
