/*
 * Extends the attachment model with three layout numbers and the id of the theme it belongs to.
 */
namespace Attain.Contract.Models
{
    public class ThemeImageModel : AttachmentModel
    {
        #region Public Properties

        public int Dimension { get; set; }
        public int FixedValue { get; set; }
        public int Margin { get; set; }

        public int ThemeId { get; set; }

        #endregion Public Properties
    }
}
