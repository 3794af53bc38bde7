/*
 * Priority levels run from None at zero, with Other set apart at 99.
 */
namespace DraleRel
{
    public enum Priority
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Forth = 4,
        Other = 99
    }
}
