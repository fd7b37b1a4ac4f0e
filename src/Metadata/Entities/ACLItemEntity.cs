/*
 * Turns one ACLItem into a row of access rights by copying its five fields and adding the
 * application and owner columns; the constructor does not set Id, so it stays Guid.Empty. The
 * parameterless constructor leaves all columns at their defaults, with OriginalId and OriginalType
 * as empty strings rather than null.
 */
using GALREVAN.Framework.Entities;

namespace GALREVAN.Metadata.Entities
{
    /// <summary>
    /// One row of the ACL table: one access right on one owner.
    /// </summary>
    public class ACLItemEntity : ACLItem
    {
        public ACLItemEntity()
        {
        }

        public ACLItemEntity(Guid applicationId, string originalId, string originalType, ACLItem aclItem)
        {
            ApplicationId = applicationId;
            OriginalId = originalId;
            OriginalType = originalType;
            ObjectId = aclItem.ObjectId;
            ObjectCode = aclItem.ObjectCode;
            ObjectName = aclItem.ObjectName;
            ObjectType = aclItem.ObjectType;
            AccessType = aclItem.AccessType;
        }

        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string OriginalId { get; set; } = string.Empty;
        public string OriginalType { get; set; } = string.Empty;
    }
}
