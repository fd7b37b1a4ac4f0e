using System;
using System.Linq;
using GALREVAN.Metadata.Entities;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using System.Collections.Generic;

namespace GALREVAN.Metadata.Common
{
    /// <summary>
    /// Extension helpers that map field and permission lists to storage rows and back, and supply
    /// the column lists for selecting those rows.
    /// </summary>
    public static class MetadataBuilder
    {
        /// <summary>
        /// Chuyển list metafield thành metadata entity
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="applicationId"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <returns></returns>
        public static IEnumerable<MetadataEntity> ConvertToMetadataEntities(this List<MetaField> metaFields, Guid applicationId, string originalId, string originalType)
        {
            // Produces the non-content rows; rows made with isMetadataContent true get different
            // ids and are filtered apart on read.
            return metaFields.ConvertToMetadataEntities(applicationId, originalId, originalType, false);
        }
        /// <summary>
        /// Chuyển list metafield thành metadata entity
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="applicationId"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <param name="isMetadataContent"></param>
        /// <returns></returns>
        public static IEnumerable<MetadataEntity> ConvertToMetadataEntities(this List<MetaField> metaFields, Guid applicationId, string originalId, string originalType, bool isMetadataContent)
        {
            // Null or empty input yields null, not an empty sequence, so callers must check for
            // null before enumerating.
            if (metaFields == null || !metaFields.Any()) return null;

            // The Select is lazy and sets Id on the entities each time the result is enumerated;
            // the value is always the same, but GenerateSortOrder runs again on every enumeration.
            return metaFields
                .GenerateSortOrder(applicationId, originalId, originalType, isMetadataContent)
                .Select(x =>
                {
                    // The id is derived from the owner, field name, value and content flag, so
                    // saving the same field with the same value again gives the same id. Changing
                    // only the value gives a new id.
                    x.Id = GuidUtils.GenerateGuidFromString($"{applicationId}{originalId}{originalType}{x.MetaFieldName}{x.FieldValues}{isMetadataContent}");
                    return x;
                });
        }

        /// <summary>
        /// Chuyển list ACLItem thành ACLItemEntity
        /// </summary>
        /// <param name="aclItems"></param>
        /// <param name="applicationId"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <returns></returns>
        public static IEnumerable<ACLItemEntity> ConvertToAclItemEntities(this List<ACLItem> aclItems, Guid applicationId, string originalId, string originalType)
        {
            // Null or empty input yields null, not an empty sequence.
            if (aclItems == null || !aclItems.Any()) return null;

            // The id covers every ACL field, so two entries differing in any one field get
            // different ids, and identical entries share one id.
            return aclItems.Select(x => new ACLItemEntity(applicationId, originalId, originalType, x)
            {
                Id = GuidUtils.GenerateGuidFromString($"{applicationId}{originalId}{originalType}{x.ObjectId}{x.ObjectName}{x.ObjectCode}{x.AccessType}{x.ObjectType}")
            });
        }

        /// <summary>
        /// Convert ACLItemEntities thành ACLObject
        /// </summary>
        /// <param name="aclItemEntities"></param>
        /// <param name="original"></param>
        /// <returns></returns>
        public static ACLObject ConvertToAclObject(this IEnumerable<ACLItemEntity> aclItemEntities, IOriginal original)
        {
            // Only entries whose OriginalId and OriginalType match the original are kept, so a
            // mixed batch of entities can be passed in.
            return new ACLObject()
            {
                ObjectId = original.OriginalId,
                ACLItems = aclItemEntities.ConvertToAclItems(original.OriginalId, original.OriginalType).ToList()
            };
        }

        /// <summary>
        /// Convert ACLItemEntities thành list ACLItem
        /// </summary>
        /// <param name="aclItemEntities"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <returns></returns>
        public static IEnumerable<ACLItem> ConvertToAclItems(this IEnumerable<ACLItemEntity> aclItemEntities, string originalId, string originalType)
        {
            // Lazy iterator: filtering and mapping happen during enumeration, and entities for
            // other owners are skipped silently.
            foreach (var item in aclItemEntities)
            {
                if (item.OriginalId != originalId) continue;
                if (item.OriginalType != originalType) continue;

                yield return new ACLItem()
                {
                    AccessType = item.AccessType,
                    ObjectCode = item.ObjectCode,
                    ObjectId = item.ObjectId,
                    ObjectName = item.ObjectName,
                    ObjectType = item.ObjectType
                };
            }
        }

        /// <summary>
        /// Convert MetadataEntities thành list MetaField
        /// </summary>
        /// <param name="metadataEntities"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <param name="isMetadataContent"></param>
        /// <returns></returns>
        public static IEnumerable<MetaField> ConvertToMetaFields(this IEnumerable<MetadataEntity> metadataEntities, string originalId, string originalType, bool isMetadataContent)
        {
            // Lazy iterator; rows must match the content flag, owner id and owner type, so one
            // query result can hold fields for several owners.
            foreach (var item in metadataEntities)
            {
                if (item.IsMetadataContent != isMetadataContent) continue;
                if (item.OriginalId != originalId) continue;
                if (item.OriginalType != originalType) continue;

                yield return new MetaField()
                {
                    Id = item.MetadataId,
                    ParentId = item.ParentId,
                    AllowNulls = item.AllowNulls,
                    AllowSearch = item.AllowSearch,
                    AllowToModify = item.AllowToModify,
                    AllowToView = item.AllowToView,
                    DefaultValue = item.DefaultValue,
                    DisplayName = item.DisplayName,
                    FieldName = item.MetaFieldName,
                    FieldType = item.FieldType,
                    FieldValues = item.FieldValues,
                    FieldValueTexts = item.FieldValueTexts,
                    FieldSelectionValues = item.FieldSelectionValues,
                    IsMultipleLanguage = item.IsMultipleLanguage,
                    FieldDisplayName = item.FieldDisplayName,
                    FieldValueType = item.FieldValueType,
                    RelatedFieldNames = item.RelatedFieldNames,
                    SortOrder = item.Sort
                };
            }
        }
        /// <summary>
        /// Tạo sortorder cho từng field
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="applicationId"></param>
        /// <param name="originalId"></param>
        /// <param name="originalType"></param>
        /// <param name="isMetadataContent"></param>
        /// <returns></returns>
        public static IEnumerable<MetadataEntity> GenerateSortOrder(this IEnumerable<MetaField> metaFields, Guid applicationId, string originalId, string originalType, bool isMetadataContent)
        {
            // Builds one entity per distinct (name, value) pair, with a nine-character sort key,
            // and places direct children of a non-modifiable field right after it.
            List<MetadataEntity> entities = new List<MetadataEntity>();
            foreach (var meta in metaFields)
            {
                // A later field with the same name and value as one already added is skipped; the
                // same name with a different value is kept. This lookup scans the list, so the
                // loop is quadratic.
                if (entities.FirstOrDefault(x => x.MetaFieldName == meta.FieldName && x.FieldValues == meta.FieldValues) != null)
                {
                    continue;
                }
                //Add meta thường
                string sortOrder = meta.SortOrder.ToString();
                // Sort key example: SortOrder 5 becomes "005", then "005000000". Values above 999
                // give more than three leading digits, and above nine digits PadRight adds
                // nothing.
                sortOrder = sortOrder.PadLeft(3, '0');
                sortOrder = sortOrder.PadRight(9, '0');
                // A child of a non-modifiable parent that comes first is added in its own place
                // here, then replaced when its parent adds it below.
                entities.Add(new MetadataEntity(applicationId, originalId, originalType, meta, isMetadataContent) { SortOrder = sortOrder });

                //Khi field ko đc modify
                if (!meta.AllowToModify)
                {
                    //Lấy các field con trực tiếp
                    foreach (MetaField child in metaFields.Where(x => x.ParentId == meta.Id))
                    {
                        string childSortOrder = child.SortOrder.ToString();
                        string parentSortOrder = meta.SortOrder.ToString().PadLeft(3, '0');

                        childSortOrder = childSortOrder.PadLeft(3, '0');
                        // Child key example: parent 5 and child 12 give "005" + "012" = "005012",
                        // padded to "005012000", so it sorts after the parent's "005000000".
                        childSortOrder = parentSortOrder + childSortOrder;
                        childSortOrder = childSortOrder.PadRight(9, '0');

                        // The parent is not required to appear before its children in the input,
                        // so a child already added in its own place is replaced.
                        entities.RemoveAll(x => x.MetaFieldName == child.FieldName && x.FieldValues == child.FieldValues);
                        entities.Add(new MetadataEntity(applicationId, originalId, originalType, child, isMetadataContent) { SortOrder = childSortOrder });
                    }
                }
            }

            return entities;
        }

        /// <summary>
        /// Các cột của metadataentity
        /// </summary>
        /// <returns></returns>
        public static string BuildColumnsSelectMetadataEntity()
        {
            // Column names must match the MetadataEntity properties the rows are mapped into; keep
            // this list in step with the table.
            return
                @"[Id]
,[IsMetadataContent]
,[ApplicationId]
,[MetadataId]
,[OriginalId]
,[OriginalType]
,[MetaFieldName]
,[FieldDisplayName]
,[FieldValueType]
,[DisplayName]
,[ParentId]
,[FieldType]
,[IsCultureSpecific]
,[LanguageName]
,[BooleanValue]
,[DoubleValue]
,[DateTimeValue]
,[StringValue]
,[GuidValue]
,[FieldValueTexts]
,[FieldValues]
,[DefaultValue]
,[RelatedFieldNameJson]
,[FieldSelectionValueJson]
,[SortOrder]
,[Sort]
,[AllowNulls]
,[AllowSearch]
,[AllowToView]
,[AllowToModify]
,[IsMultipleLanguage]";
        }

        /// <summary>
        /// Các cột của aclitementity
        /// </summary>
        /// <returns></returns>
        public static string BuildColumnsSelectAclItemEntity()
        {
            // Column names must match the ACLItemEntity properties.
            return
                @"[Id]
,[ApplicationId]
,[OriginalId]
,[OriginalType]
,[ObjectId]
,[ObjectCode]
,[ObjectName]
,[ObjectType]
,[AccessType]";
        }

    }
}
