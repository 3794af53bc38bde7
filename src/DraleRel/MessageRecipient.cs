/*
 * Explicit integers keep each recipient's number fixed even if the members are reordered.
 */
namespace DraleRel
{
    public enum MessageRecipient
    {
        Kitchen = 0,
        Waiter = 1,
        Completed = 2,
    }
}
