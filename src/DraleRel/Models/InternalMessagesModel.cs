namespace DraleRel.Models;

public class InternalMessagesModel
{
    public int ID { get; set; }
    public string DepartmentNo { get; set; } = string.Empty;
    public string TableRef { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Recipient doubles as the message's state: KitchenView sets it to Completed once the message
    /// is handled.
    /// </summary>
    public MessageRecipient Recipient { get; set; }
    public DateTime MessageTimestamp { get; set; }
}
