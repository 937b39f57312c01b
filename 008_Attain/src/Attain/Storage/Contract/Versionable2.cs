using System;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Contract
{
    public abstract class Versionable2 : Versionable
    {
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Created At")]
        public DateTime CreatedAt { get; set; } = new DateTime(1753, 1, 1);
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Modified At")]
        public DateTime ModifiedAt { get; set; } = new DateTime(1753, 1, 1);
    }
}
