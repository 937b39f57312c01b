/*
 * Versionable variant whose constructor sets CreatedAt and ModifiedAt to the same fixed date, so a
 * new instance passes the CreatedAt == ModifiedAt test used by UpdateDefaults.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Attain.Storage.Contract
{
    public abstract class Versionable2 : Versionable
    {
        /// <summary>
        /// Hides the base property with new but stores the value in the base, so both properties
        /// see one value.
        /// </summary>
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Created At")]
        public new DateTime CreatedAt { get => base.CreatedAt; set => base.CreatedAt = value; }
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}", ApplyFormatInEditMode = true)]
        [Display(Name = "Modified At")]
        public new DateTime ModifiedAt { get => base.ModifiedAt; set => base.ModifiedAt = value; }

        protected Versionable2()
        {
            CreatedAt = new DateTime(1753, 1, 1);
            ModifiedAt = new DateTime(1753, 1, 1);
        }
    }
}
