using System.Collections.Generic;

namespace Attain.Contract.Models;

public class HomeCategoryModel
{
    public int Id { get; set; }

    public string InternalRef { get; set; }

    public string Title { get; set; }

    public bool Active { get; set; }

    /// <summary>
    /// How it's going to appear in the UI.
    /// </summary>
    public int Order { get; set; }

    public ICollection<HomeCategoryTileModel> Tiles { get; set; }
}
