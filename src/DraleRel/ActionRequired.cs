/*
 * Declares four stage values whose integers are fixed at zero through three.
 */
namespace DraleRel
{
    public enum ActionRequired
    {
        Stage0 = 0,
        Stage1 = 1,
        Stage2 = 2,
        Stage3 = 3,
    }
}
