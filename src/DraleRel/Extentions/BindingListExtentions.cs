using System.ComponentModel;

namespace DraleRel.Extentions;

public static class BindingListExtentions
{
    public static void AddRange<T>(this BindingList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            // Each Add raises its own ListChanged event, one per item.
            list.Add(item);
        }
    }
}
