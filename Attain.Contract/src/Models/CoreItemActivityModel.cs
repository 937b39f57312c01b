/*
 * Groups activity entries under one date; Items stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class CoreItemActivityModel
    {
        public DateTime Date { get; set; }
        public ICollection<CoreItemActivityItemModel> Items { get; set; }
    }
}
