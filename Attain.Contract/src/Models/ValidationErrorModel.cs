/*
 * One validation failure: the property name, its message, and the list position when the error
 * came from a list.
 */
namespace Attain.Contract.Models
{
    public class ValidationErrorModel
    {
        #region Public Properties
        
        public string Source { get; set; }

        public string Message { get; set; }

        public int? Index { get; set; }

        #endregion Public Properties
    }
}
