/*
 * Writes access-control rows for one application into a caller-named table. Each item gets one
 * T-SQL batch that inserts when no row has the item's Id and ApplicationId, updates otherwise, and
 * reads the stored row back. SaveAsync first deletes rows of the given original type whose
 * OriginalId matches any item, then upserts every item. The single-item overloads wrap their
 * entity in a one-element array and return the first result of the list versions.
 */
using Dapper;
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class AclItemDapperDbContextExtensions
    {
        public static async Task<ACLItemEntity?> CreateOrUpdateAsync(this IDbConnection connection, Guid applicationId, string tableName, ACLItemEntity aclItem)
        {
            // The list version returns one row per input, so this yields the row written for
            // aclItem.
            return (await connection.CreateOrUpdateAsync(applicationId, tableName, new[] { aclItem })).FirstOrDefault();
        }

        /// <summary>
        /// Items are written one query at a time in input order, so the result lines up with
        /// aclItems. ApplicationId is always taken from the argument, never from the entity.
        /// </summary>
        public static async Task<IEnumerable<ACLItemEntity>> CreateOrUpdateAsync(this IDbConnection connection, Guid applicationId, string tableName, IEnumerable<ACLItemEntity> aclItems)
        {
            var updates = new List<ACLItemEntity>();
            // A closing bracket inside a bracket-quoted name must be doubled, so a table named
            // Acl]X becomes [Acl]]X] in the SQL.
            tableName = tableName?.Replace("]", "]]")!;

            foreach (var aclItem in aclItems)
            {
                Dictionary<string, object?> parameters = new Dictionary<string, object?>();

                // The new Guid is set on the caller's object, so the caller sees the assigned key
                // after the call.
                if (aclItem.Id == Guid.Empty)
                {
                    aclItem.Id = Guid.NewGuid();
                }

                // Keys must match the @ placeholders that the query below builds from nameof.
                parameters.TryAdd("@Id", aclItem.Id);
                parameters.TryAdd("@ApplicationId", applicationId);
                parameters.TryAdd("@AccessType", aclItem.AccessType);
                parameters.TryAdd("@ObjectCode", aclItem.ObjectCode);
                parameters.TryAdd("@ObjectId", aclItem.ObjectId);
                parameters.TryAdd("@ObjectName", aclItem.ObjectName);
                parameters.TryAdd("@ObjectType", aclItem.ObjectType);
                parameters.TryAdd("@OriginalId", aclItem.OriginalId);
                parameters.TryAdd("@OriginalType", aclItem.OriginalType);

                // The update branch leaves Id and ApplicationId untouched. Both branches end in a
                // SELECT of the written row, so one result set comes back either way.
                var query = $@"
IF NOT EXISTS (
    SELECT [{nameof(ACLItemEntity.Id)}] 
    FROM [{tableName}] 
    WHERE 
        [{nameof(ACLItemEntity.Id)}] = @Id AND
        [{nameof(ACLItemEntity.ApplicationId)}] = @ApplicationId)
BEGIN
    INSERT INTO [{tableName}]
    (
        [{nameof(ACLItemEntity.Id)}]
        ,[{nameof(ACLItemEntity.ApplicationId)}]
        ,[{nameof(ACLItemEntity.AccessType)}]
        ,[{nameof(ACLItemEntity.ObjectCode)}]
        ,[{nameof(ACLItemEntity.ObjectId)}]
        ,[{nameof(ACLItemEntity.ObjectName)}]
        ,[{nameof(ACLItemEntity.ObjectType)}]
        ,[{nameof(ACLItemEntity.OriginalId)}]
        ,[{nameof(ACLItemEntity.OriginalType)}]
    )
    VALUES(
         @{nameof(ACLItemEntity.Id)}
        ,@{nameof(ACLItemEntity.ApplicationId)}
        ,@{nameof(ACLItemEntity.AccessType)}
        ,@{nameof(ACLItemEntity.ObjectCode)}
        ,@{nameof(ACLItemEntity.ObjectId)}
        ,@{nameof(ACLItemEntity.ObjectName)}
        ,@{nameof(ACLItemEntity.ObjectType)}
        ,@{nameof(ACLItemEntity.OriginalId)}
        ,@{nameof(ACLItemEntity.OriginalType)}
);

SELECT *
FROM [{tableName}]
WHERE 
    [{nameof(ACLItemEntity.Id)}] = @Id AND
    [{nameof(ACLItemEntity.ApplicationId)}] = @ApplicationId AND
    [{nameof(ACLItemEntity.OriginalType)}] = @OriginalType;

END
ELSE
BEGIN
    UPDATE [{tableName}]
    SET 
         [{nameof(ACLItemEntity.AccessType)}]=@{nameof(ACLItemEntity.AccessType)}
        ,[{nameof(ACLItemEntity.ObjectCode)}]=@{nameof(ACLItemEntity.ObjectCode)}
        ,[{nameof(ACLItemEntity.ObjectId)}]=@{nameof(ACLItemEntity.ObjectId)}
        ,[{nameof(ACLItemEntity.ObjectName)}]=@{nameof(ACLItemEntity.ObjectName)}
        ,[{nameof(ACLItemEntity.ObjectType)}]=@{nameof(ACLItemEntity.ObjectType)}
        ,[{nameof(ACLItemEntity.OriginalId)}]=@{nameof(ACLItemEntity.OriginalId)}
        ,[{nameof(ACLItemEntity.OriginalType)}]=@{nameof(ACLItemEntity.OriginalType)}

    WHERE 
        [{nameof(ACLItemEntity.Id)}] = @Id AND
        [{nameof(ACLItemEntity.ApplicationId)}] = @ApplicationId 

    SELECT *
    FROM [{tableName}]
    WHERE 
        [{nameof(ACLItemEntity.Id)}] = @Id AND
        [{nameof(ACLItemEntity.ApplicationId)}] = @ApplicationId AND
        [{nameof(ACLItemEntity.OriginalType)}] = @OriginalType;
END";
                // QueryFirstAsync maps the first returned row and throws if there is none.
                var result = await connection.QueryFirstAsync<ACLItemEntity>(query, parameters);

                updates.Add(result);
            }

            return updates;
        }

        /// <summary>
        /// A null or empty originalIds returns an empty list without calling the database.
        /// </summary>
        public static async Task<IEnumerable<ACLItemEntity>> DeleteAclItemAsync(this IDbConnection connection, 
            Guid applicationId, 
            string tableName,
            string originalType, IEnumerable<string> originalIds)
        {
            if(originalIds == null || !originalIds.Any())
            {
                return new List<ACLItemEntity>();
            }


            var whereClause = $"[ApplicationId] = @applicationId AND [OriginalType] = @originalType ";
            var parameters = new Dictionary<string, object?>()
            {
                { "@applicationId", applicationId },
                { "@originalType", originalType },
            };

            // The same parameter dictionary is passed in, so placeholders added for the id list
            // travel with the delete.
            var originalIdClause = DapperDbContextExtensions.BuildListExpression(originalIds, "OriginalId", parameters);

            whereClause += $" AND {originalIdClause}";

            return await connection.DeleteAsync<ACLItemEntity>(tableName, "OUTPUT DELETED.*", whereClause, parameters);
        }

        /// <summary>
        /// originalType only scopes the delete; each item's own OriginalType is what gets stored.
        /// Example: OriginalIds A, A, B delete rows for A and B, then all three items are upserted.
        /// </summary>
        public static async Task<IEnumerable<ACLItemEntity>> SaveAsync(this IDbConnection connection, Guid applicationId, string tableName, string originalType, IEnumerable<ACLItemEntity> aclItems)
        {
            var originalIds = aclItems.Select(x => x.OriginalId).Distinct();

            await connection.DeleteAclItemAsync(applicationId, tableName,originalType, originalIds);

            return await connection.CreateOrUpdateAsync(applicationId, tableName, aclItems);
        }

        public static async Task<ACLItemEntity?> SaveAsync(this IDbConnection connection, Guid applicationId, string tableName, string originalType, ACLItemEntity aclItem)
        {
            return (await connection.SaveAsync(applicationId, tableName, originalType, new[] { aclItem })).FirstOrDefault();
        }
    }
}
