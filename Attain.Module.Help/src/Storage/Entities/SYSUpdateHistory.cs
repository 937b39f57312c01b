/*
 * Plain entity with no base class, recording an update version, its time and a control column
 * value.
 */
using System;

namespace Attain.Module.Help.Storage.Entities;

public class SYSUpdateHistory
{
    public int Id { get; set; }
    public string UpdateVersion { get; set; }
    public DateTime Time { get; set; }
    public string UpdateControlColumn { get; set; }
}
