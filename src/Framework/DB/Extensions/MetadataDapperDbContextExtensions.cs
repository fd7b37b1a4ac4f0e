/*
 * Persists metadata entities into a caller-named table for one application. For each entity,
 * CreateOrUpdateAsync sends a T-SQL batch that inserts the row when no row has that Id and
 * ApplicationId and otherwise updates every other column. The batch then reads the row back, and
 * the method collects what the database returned. SaveAsync first clears the rows of one original
 * type and content flag whose OriginalId matches any incoming entity, then hands all entities to
 * the upsert. The single-entity overload wraps its entity in a one-element array and returns the
 * first result. Entities with an empty Id get a new Guid written onto the caller's object.
 */
using Dapper;
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Metadata = GALREVAN.Metadata;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class MetadataDapperDbContextExtensions
    {
        /// <summary>
        /// Removes the application's rows that match isMetadataContent, originalType and the
        /// OriginalId list. A null or empty list returns an empty list without calling the
        /// database.
        /// </summary>
        public static async Task<IEnumerable<Metadata.Entities.MetadataEntity>> DeleteMetadataAsync(this IDbConnection connection, 
            Guid applicationId, 
            string tableName, 
            bool isMetadataContent, 
            string originalType, 
            IEnumerable<string> originalIds)
        {
            if(originalIds == null || !originalIds.Any())
            {
                return new List<Metadata.Entities.MetadataEntity>();
            }


            // Column names are literal strings here, unlike the nameof-built upsert SQL, so a
            // property rename is not picked up by this filter.
            var whereClause = $"[ApplicationId] = @applicationId AND [IsMetadataContent] = @isMetadataContent AND [OriginalType] = @originalType";
            var parameters = new Dictionary<string, object?>()
            {
                { "@applicationId", applicationId },
                { "@originalType", originalType },
                { "@isMetadataContent", isMetadataContent },
            };

            // BuildListExpression receives the same parameter dictionary, so placeholders it adds
            // for the ids are sent along with the delete.
            var originalIdClause = DapperDbContextExtensions.BuildListExpression(originalIds, "OriginalId", parameters);

            // Example: ids A and B produce the application, content-flag and type conditions
            // followed by the expression built for A and B, all joined by AND.
            whereClause += $" AND {originalIdClause}";

            // OUTPUT DELETED.* is the SQL Server clause that returns the removed rows, and those
            // rows form this method's result.
            return await connection.DeleteAsync<Metadata.Entities.MetadataEntity>(tableName, "OUTPUT DELETED.*", whereClause, parameters);
        }

        /// <summary>
        /// isMetadataContent and originalType only scope the delete. The values stored are each
        /// entity's own IsMetadataContent and OriginalType, which the upsert binds from the entity.
        /// </summary>
        public static async Task<IEnumerable<Metadata.Entities.MetadataEntity>> SaveAsync(this IDbConnection connection, 
            Guid applicationId, 
            string tableName, 
            bool isMetadataContent,
            string originalType, 
            IEnumerable<Metadata.Entities.MetadataEntity> metadataEntities)
        {
            // Distinct passes each OriginalId once; for example, entities with A, A, B give A and
            // B. The sequence is lazy and is enumerated inside the delete.
            var originalIds = metadataEntities.Select(x => x.OriginalId).Distinct();

            // The delete has to come first. The upsert matches only on Id and ApplicationId, so
            // without it, rows of these originals whose Ids are absent from the new set would
            // remain.
            await connection.DeleteMetadataAsync(applicationId, tableName, isMetadataContent, originalType, originalIds);

            // After the delete, most entities take the insert branch. One whose Id still exists,
            // for example because it is stored under another original type or content flag, takes
            // the update branch instead.
            return await connection.CreateOrUpdateAsync(applicationId, tableName, metadataEntities);
        }

        public static async Task<Metadata.Entities.MetadataEntity?> CreateOrUpdateAsync(this IDbConnection connection, Guid applicationId, string tableName, Metadata.Entities.MetadataEntity metadataEntity)
        {
            // FirstOrDefault returns the single upserted row. An empty result cannot occur here,
            // because QueryFirstAsync throws instead of returning nothing.
            return (await connection.CreateOrUpdateAsync(applicationId, tableName, new[] { metadataEntity })).FirstOrDefault();
        }

        /// <summary>
        /// One query per entity, awaited in input order, so the returned list matches
        /// metadataEntities position by position.
        /// </summary>
        public static async Task<IEnumerable<Metadata.Entities.MetadataEntity>> CreateOrUpdateAsync(this IDbConnection connection, Guid applicationId, string tableName, IEnumerable<Metadata.Entities.MetadataEntity> metadataEntities)
        {
            // Collects the rows as read back from the table after each write, not the input
            // objects.
            var updates = new List<Metadata.Entities.MetadataEntity>();

            foreach (var metadataEntity in metadataEntities)
            {
                // A fresh dictionary per entity keeps one entity's values out of the next query.
                Dictionary<string, object?> parameters = new Dictionary<string, object?>();

                // Assigning the Guid before binding makes the stored Id and the caller's object
                // agree after the call.
                if (metadataEntity.Id == Guid.Empty)
                {
                    metadataEntity.Id = Guid.NewGuid();
                }

                // Each key feeds a placeholder that the query builds from nameof, so renaming an
                // entity property renames both column and placeholder, and the key here has to
                // follow. ApplicationId is always taken from the argument, never from the entity.
                parameters.TryAdd("@Id", metadataEntity.Id);
                parameters.TryAdd("@ApplicationId", applicationId);
                parameters.TryAdd("@LanguageName", metadataEntity.LanguageName);
                parameters.TryAdd("@ParentId", metadataEntity.ParentId);
                parameters.TryAdd("@StringValue", metadataEntity.StringValue);
                parameters.TryAdd("@SortOrder", metadataEntity.SortOrder);
                parameters.TryAdd("@Sort", metadataEntity.Sort);
                parameters.TryAdd("@RelatedFieldNameJson", metadataEntity.RelatedFieldNameJson);
                parameters.TryAdd("@AllowNulls", metadataEntity.AllowNulls);
                parameters.TryAdd("@AllowSearch", metadataEntity.AllowSearch);
                parameters.TryAdd("@AllowToModify", metadataEntity.AllowToModify);
                parameters.TryAdd("@AllowToView", metadataEntity.AllowToView);
                parameters.TryAdd("@BooleanValue", metadataEntity.BooleanValue);
                parameters.TryAdd("@DateTimeValue", metadataEntity.DateTimeValue);
                parameters.TryAdd("@DefaultValue", metadataEntity.DefaultValue);
                parameters.TryAdd("@DisplayName", metadataEntity.DisplayName);
                parameters.TryAdd("@DoubleValue", metadataEntity.DoubleValue);
                parameters.TryAdd("@FieldDisplayName", metadataEntity.FieldDisplayName);
                parameters.TryAdd("@FieldSelectionValueJson", metadataEntity.FieldSelectionValueJson);
                parameters.TryAdd("@FieldType", metadataEntity.FieldType);
                parameters.TryAdd("@FieldValues", metadataEntity.FieldValues);
                parameters.TryAdd("@FieldValueTexts", metadataEntity.FieldValueTexts);
                parameters.TryAdd("@FieldValueType", metadataEntity.FieldValueType);
                parameters.TryAdd("@GuidValue", metadataEntity.GuidValue);
                parameters.TryAdd("@IsCultureSpecific", metadataEntity.IsCultureSpecific);
                parameters.TryAdd("@IsMetadataContent", metadataEntity.IsMetadataContent);
                parameters.TryAdd("@IsMultipleLanguage", metadataEntity.IsMultipleLanguage);
                parameters.TryAdd("@MetaFieldName", metadataEntity.MetaFieldName);
                parameters.TryAdd("@OriginalId", metadataEntity.OriginalId);
                parameters.TryAdd("@OriginalType", metadataEntity.OriginalType);
                parameters.TryAdd("MetadataId", metadataEntity.MetadataId);


                // tableName is interpolated as given, without brackets, so the caller must pass a
                // ready SQL table reference such as [dbo].[Metadata]; only the values go through
                // parameters. Each branch ends with a SELECT of the written row. The insert branch
                // also filters that read on OriginalType, while the update branch reads back by Id
                // and ApplicationId alone.
                var query = $@"
IF NOT EXISTS (
    SELECT [Id] 
    FROM {tableName} 
    WHERE 
        [{nameof(Metadata.Entities.MetadataEntity.Id)}] = @Id AND
        [{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}] = @ApplicationId)
BEGIN
    INSERT INTO {tableName}
    (
        [{nameof(Metadata.Entities.MetadataEntity.Id)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.LanguageName)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.ParentId)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.StringValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.SortOrder)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.Sort)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.RelatedFieldNameJson)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowNulls)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowSearch)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowToModify)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowToView)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.BooleanValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.DateTimeValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.DefaultValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.DisplayName)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.DoubleValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldDisplayName)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldSelectionValueJson)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldType)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValues)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValueTexts)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValueType)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.GuidValue)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.IsCultureSpecific)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.IsMetadataContent)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.IsMultipleLanguage)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.MetaFieldName)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.MetadataId)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.OriginalId)}]
        ,[{nameof(Metadata.Entities.MetadataEntity.OriginalType)}]
    )
    VALUES(
         @{nameof(Metadata.Entities.MetadataEntity.Id)}
        ,@{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}
        ,@{nameof(Metadata.Entities.MetadataEntity.LanguageName)}
        ,@{nameof(Metadata.Entities.MetadataEntity.ParentId)}
        ,@{nameof(Metadata.Entities.MetadataEntity.StringValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.SortOrder)}
        ,@{nameof(Metadata.Entities.MetadataEntity.Sort)}
        ,@{nameof(Metadata.Entities.MetadataEntity.RelatedFieldNameJson)}
        ,@{nameof(Metadata.Entities.MetadataEntity.AllowNulls)}
        ,@{nameof(Metadata.Entities.MetadataEntity.AllowSearch)}
        ,@{nameof(Metadata.Entities.MetadataEntity.AllowToModify)}           
        ,@{nameof(Metadata.Entities.MetadataEntity.AllowToView)}
        ,@{nameof(Metadata.Entities.MetadataEntity.BooleanValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.DateTimeValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.DefaultValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.DisplayName)}
        ,@{nameof(Metadata.Entities.MetadataEntity.DoubleValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldDisplayName)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldSelectionValueJson)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldType)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldValues)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldValueTexts)}
        ,@{nameof(Metadata.Entities.MetadataEntity.FieldValueType)}
        ,@{nameof(Metadata.Entities.MetadataEntity.GuidValue)}
        ,@{nameof(Metadata.Entities.MetadataEntity.IsCultureSpecific)}
        ,@{nameof(Metadata.Entities.MetadataEntity.IsMetadataContent)}
        ,@{nameof(Metadata.Entities.MetadataEntity.IsMultipleLanguage)}
        ,@{nameof(Metadata.Entities.MetadataEntity.MetaFieldName)}
        ,@{nameof(Metadata.Entities.MetadataEntity.MetadataId)}
        ,@{nameof(Metadata.Entities.MetadataEntity.OriginalId)}
        ,@{nameof(Metadata.Entities.MetadataEntity.OriginalType)}
);

SELECT *
FROM {tableName}
WHERE 
    [{nameof(Metadata.Entities.MetadataEntity.Id)}] = @Id AND
    [{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}] = @ApplicationId AND
    [{nameof(Metadata.Entities.MetadataEntity.OriginalType)}] = @OriginalType

END
ELSE
BEGIN
    UPDATE {tableName}
    SET 
        [{nameof(Metadata.Entities.MetadataEntity.LanguageName)}]=@{nameof(Metadata.Entities.MetadataEntity.LanguageName)}
        ,[{nameof(Metadata.Entities.MetadataEntity.ParentId)}]=@{nameof(Metadata.Entities.MetadataEntity.ParentId)}
        ,[{nameof(Metadata.Entities.MetadataEntity.StringValue)}]=@{nameof(Metadata.Entities.MetadataEntity.StringValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.SortOrder)}]=@{nameof(Metadata.Entities.MetadataEntity.SortOrder)}
        ,[{nameof(Metadata.Entities.MetadataEntity.Sort)}]=@{nameof(Metadata.Entities.MetadataEntity.Sort)}
        ,[{nameof(Metadata.Entities.MetadataEntity.RelatedFieldNameJson)}]=@{nameof(Metadata.Entities.MetadataEntity.RelatedFieldNameJson)}
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowNulls)}]=@{nameof(Metadata.Entities.MetadataEntity.AllowNulls)}
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowSearch)}]=@{nameof(Metadata.Entities.MetadataEntity.AllowSearch)}
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowToModify)}]=@{nameof(Metadata.Entities.MetadataEntity.AllowToModify)}
        ,[{nameof(Metadata.Entities.MetadataEntity.AllowToView)}]=@{nameof(Metadata.Entities.MetadataEntity.AllowToView)}
        ,[{nameof(Metadata.Entities.MetadataEntity.BooleanValue)}]=@{nameof(Metadata.Entities.MetadataEntity.BooleanValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.DateTimeValue)}]=@{nameof(Metadata.Entities.MetadataEntity.DateTimeValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.DefaultValue)}]=@{nameof(Metadata.Entities.MetadataEntity.DefaultValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.DisplayName)}]=@{nameof(Metadata.Entities.MetadataEntity.DisplayName)}
        ,[{nameof(Metadata.Entities.MetadataEntity.DoubleValue)}]=@{nameof(Metadata.Entities.MetadataEntity.DoubleValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldDisplayName)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldDisplayName)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldSelectionValueJson)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldSelectionValueJson)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldType)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldType)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValues)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldValues)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValueTexts)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldValueTexts)}
        ,[{nameof(Metadata.Entities.MetadataEntity.FieldValueType)}]=@{nameof(Metadata.Entities.MetadataEntity.FieldValueType)}
        ,[{nameof(Metadata.Entities.MetadataEntity.GuidValue)}]=@{nameof(Metadata.Entities.MetadataEntity.GuidValue)}
        ,[{nameof(Metadata.Entities.MetadataEntity.IsCultureSpecific)}]=@{nameof(Metadata.Entities.MetadataEntity.IsCultureSpecific)}
        ,[{nameof(Metadata.Entities.MetadataEntity.IsMetadataContent)}]=@{nameof(Metadata.Entities.MetadataEntity.IsMetadataContent)}
        ,[{nameof(Metadata.Entities.MetadataEntity.IsMultipleLanguage)}]=@{nameof(Metadata.Entities.MetadataEntity.IsMultipleLanguage)}
        ,[{nameof(Metadata.Entities.MetadataEntity.MetaFieldName)}]=@{nameof(Metadata.Entities.MetadataEntity.MetaFieldName)}
        ,[{nameof(Metadata.Entities.MetadataEntity.MetadataId)}]=@{nameof(Metadata.Entities.MetadataEntity.MetadataId)}
        ,[{nameof(Metadata.Entities.MetadataEntity.OriginalId)}]=@{nameof(Metadata.Entities.MetadataEntity.OriginalId)}
        ,[{nameof(Metadata.Entities.MetadataEntity.OriginalType)}] = @{nameof(Metadata.Entities.MetadataEntity.OriginalType)}
    WHERE 
        [{nameof(Metadata.Entities.MetadataEntity.Id)}] = @Id AND
        [{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}] = @ApplicationId 

    SELECT *
    FROM {tableName}
    WHERE 
        [Id] = @Id AND 
        [{nameof(Metadata.Entities.MetadataEntity.ApplicationId)}] = @ApplicationId
END";

                // QueryFirstAsync maps the row selected by whichever branch ran and throws if the
                // batch returns no row.
                var result = await connection.QueryFirstAsync<Metadata.Entities.MetadataEntity>(query, parameters);

                updates.Add(result);
            }

            return updates;
        }
    }
}
