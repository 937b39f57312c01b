/*
 * Describes one field change with old and new values and references, and derives a readable field
 * title when none is set.
 */
using System;
using System.Text.RegularExpressions;

namespace Attain.Contract.Models
{
    public class UpdateChangeModel
    {
        private string _fieldTitle;

        public string FieldName { get; set; }


        public string FieldTitle
        {
            get
            {
                // Without a set title, a space goes before each inner capital run, so "StartDate"
                // reads "Start Date". FieldName must then be non-null, and setting the title to
                // null restores the derived one.
                if (_fieldTitle == null)
                {
                    // @see http://stackoverflow.com/a/13388953
                    return Regex.Replace(FieldName, @"(\B[A-Z]+?(?=[A-Z][^A-Z])|\B[A-Z]+?(?=[^A-Z]))", " $1");
                }
                else
                {
                    return _fieldTitle;
                }
            }

            set
            {
                _fieldTitle = value;
            }
        }

        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public string OldValueRef { get; set; }
        public string NewValueRef { get; set; }

        public bool ShowNewValue { get; set; }
    }
}
