using System.Collections.Generic;
using System.Runtime.Serialization;
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class HomeSectionModel
{
    public int Id { get; set; }

    /// <summary>
    /// How it's going to appear in the UI.
    /// </summary>
    [DataMember(IsRequired = false, EmitDefaultValue = false)]
    public int Order { get; set; }

    public ICollection<HomeCategoryModel> Categories { get; set; }
}
