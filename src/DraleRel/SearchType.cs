/*
 * Search modes, numbered zero to four, whose Description attributes hold Norwegian display labels
 * that can be read through reflection.
 */
using System.ComponentModel;

namespace DraleRel
{
    public enum SearchType
    {
        [Description("Referanse")]
        OrderRef = 0,
        [Description("Ordre ID")]
        OrderID = 1,
        [Description("Dato")]
        Date = 2,
        [Description("Ansatt Navn")]
        EmployeeName = 3,
        [Description("Ansatt ID")]
        EmployeeID = 4,
    }
}
