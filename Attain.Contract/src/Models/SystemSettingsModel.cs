/*
 * Groups system settings into one general list and thirteen named lists, each a collection of
 * SystemSettingModel. Every list starts empty, so callers can add entries without creating the
 * collection first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    [DebuggerDisplay("{DebuggerToString(),nq}")]
    public class SystemSettingsModel
    {
        /// <summary>
        /// Each initializer runs per instance, so two models never share a list unless a caller
        /// assigns the same one.
        /// </summary>
        public ICollection<SystemSettingModel> Items { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> AchsItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> ApprItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> ApnsItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> EtlsItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> JobsItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> RgfxItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> ScimItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> SecuItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> SmtpItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> SyncItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> MsgItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> ItgsItems { get; set; } = new List<SystemSettingModel>();
        public ICollection<SystemSettingModel> HelpItems { get; set; } = new List<SystemSettingModel>();

        /// <summary>
        /// The debugger count covers only Items, so Items=0 can show while the named lists hold
        /// settings.
        /// </summary>
        public string DebuggerToString() => $"Items={Items.Count} ({nameof(SystemSettingsModel)})";
    }
}
