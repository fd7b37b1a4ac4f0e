namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// One access right of an object (a user, a group, ...) on an owner.
    /// </summary>
    public class ACLItem
    {
        public string? ObjectId { get; set; }
        public string? ObjectCode { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectType { get; set; }
        public string? AccessType { get; set; }
    }
}
