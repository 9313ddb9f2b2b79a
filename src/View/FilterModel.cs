using System;
using System.Collections.Generic;

namespace SolvoRix.View
{
    /// <summary>
    /// The receipt list's filter: DateTime.MinValue means no date; empty lists mean no tag or
    /// retailer filter. Tags are Constant.Name values, retailers are retailer names.
    /// </summary>
    public class FilterModel
    {
        public DateTime DateFilter { get; set; } = DateTime.MinValue;
        public List<string> SeletedTags { get; set; } = new List<string>();
        public List<string> SeletedRetailers { get; set; } = new List<string>();
    }
}
