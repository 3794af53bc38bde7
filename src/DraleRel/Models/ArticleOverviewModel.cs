/*
 * Holds display data for one named group: two counts shown together as text and an optional list
 * of table numbers.
 */
using System.Collections.Generic;

namespace DraleRel.Models
{
    public class ArticleOverviewModel
    {
        public int Count { get; set; }
        public int CurrentCount { get; set; }
        /// <summary>
        /// Puts the current count first and the total in brackets, so CurrentCount 3 and Count 7
        /// give "3(7)".
        /// </summary>
        public string CountFormatted => $"{CurrentCount}({Count})";
        public string Name { get; set; }
        public bool ShowTableRef { get; set; }
        public List<string> TableNos { get; set; }
    }
}
