namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// The access rights of one owner.
    /// </summary>
    public class ACLObject
    {
        public string? ObjectId { get; set; }
        public List<ACLItem> ACLItems { get; set; } = new List<ACLItem>();
    }
}
