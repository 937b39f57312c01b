/*
 * Maps a system setting to its model, copying the stored Value into both Value and InternalValue,
 * so the two start out equal.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
  public static class REFSettingExtensions
  {
    public static SystemSettingModel ToModel(this REFSetting setting) {
      return new SystemSettingModel
      {
        Id = setting.Id,
        InternalRef = setting.InternalRef,
        Title = setting.Title,
        Value = setting.Value,
        InternalValue = setting.Value,
        DataType = setting.DataType
      };
    }
  }
}
