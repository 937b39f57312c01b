/*
 * Individual summary built on IndWithColorModel, keeping its id, title and color.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class IndWithInfoModel : IndWithColorModel
{
    public string LastName { get; set; }
    public bool Active { get; set; }
}
