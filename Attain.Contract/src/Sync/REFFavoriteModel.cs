/*
 * Describes one saved favourite filter for the reference lists. It holds titles, a key, a section
 * and an order, and records which views it is active or default in. It also marks whether it is a
 * smart filter, with a focal range and secondary filter ids, and carries extra info such as a
 * count and an action view.
 */
using Attain.Contract.Models;
using System.Diagnostics;

namespace Attain.Contract.Sync
{
    /// <summary>
    /// For each instance, the debugger shows Id, InternalRef and Smart instead of the type name.
    /// </summary>
    [DebuggerDisplay("Id={Id}, IntRef={InternalRef}, Smart={Smart}")]
    public class REFFavoriteModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Label { get; set; } //only for long term filters

        public string InternalRef { get; set; }

        public string Section { get; set; }//V.6

        public int Order { get; set; }

        public bool Active { get; set; }//V.6
        public bool Default { get; set; }//V.6
        /// <summary>
        /// Active and Default flags come in pairs, one pair per view: link, preview, nested,
        /// rgraph, matrix, and matrix levels 1, 2, 3 and X.
        /// </summary>
        public bool LinkActive { get; set; }
        public bool LinkDefault { get; set; }
        public bool PreviewActive { get; set; }
        public bool PreviewDefault { get; set; }
        public bool NestedActive { get; set; }
        public bool NestedDefault { get; set; }
        public bool RgraphActive { get; set; }
        public bool RgraphDefault { get; set; }
        public bool MatrixActive { get; set; }
        public bool MatrixDefault { get; set; }
        public bool MatrixL1Active { get; set; }
        public bool MatrixL1Default { get; set; }
        public bool MatrixL2Active { get; set; }
        public bool MatrixL2Default { get; set; }
        public bool MatrixL3Active { get; set; }
        public bool MatrixL3Default { get; set; }
        public bool MatrixLXActive { get; set; }
        public bool MatrixLXDefault { get; set; }


        public bool BuiltIn { get; set; }//V.6

        //Smart filters
        public bool Smart { get; set; }//V.6
        /// <summary>
        /// Smart filter fields. The id array is not created here, so it stays null unless set.
        /// </summary>
        public FocalRangeItemModel FocalRange { get; set; }
        public int[] SecondaryFiltersOptionIds { get; set; }

        //Additional info
        public int Count { get; set; }//V.6

        public string ActionViewName { get; set; }//V.6
        public string ActionViewSerializedData { get; set; }//V.6
    }
}
