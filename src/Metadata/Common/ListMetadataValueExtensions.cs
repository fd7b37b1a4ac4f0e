using System.Collections.Generic;
using System.Linq;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Metadata.Common
{
    /// <summary>
    /// Read and write helpers for a list of field values, keyed by field name.
    /// </summary>
    public static class ListMetadataValueExtensions
    {
        /// <summary>
        /// Lấy giá trị của 1 mã số từ list metafield
        /// </summary>
        /// <param name="metadataValues"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetMetadataValue(this List<MetadataValue> metadataValues, string fieldName)
        {
            // Name lookup ignores case and takes the first match; a missing field gives an empty
            // string, and a field with a null FieldName throws.
            return metadataValues.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase))?.FieldValues ?? string.Empty;
        }
        /// <summary>
        /// Lấy giá trị của 1 mã số từ list metafield
        /// </summary>
        /// <param name="metadataValues"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetMetadataValueTexts(this List<MetadataValue> metadataValues, string fieldName)
        {
            return metadataValues.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase))?.FieldValueTexts ?? string.Empty;
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metadataValues"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public static void SetMetaFieldValue(this List<MetadataValue> metadataValues, string fieldName, string fieldValue)
        {
            // Clears the value text to empty and resets the type to Unknown with no selection
            // values.
            SetMetaFieldValue(metadataValues, fieldName, fieldValue, string.Empty);
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metadataValues"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="fieldValueTexts"></param>
        public static void SetMetaFieldValue(this List<MetadataValue> metadataValues, string fieldName, string fieldValue, string fieldValueTexts)
        {
            SetMetaFieldValue(metadataValues, fieldName, fieldValue, fieldValueTexts, MetafieldTypeEnum.Unknown, new List<MetaKeyValue>());
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metadataValues"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="fieldValueTexts"></param>
        /// <param name="metaFieldTypeEnum"></param>
        /// <param name="metaKeyValues"></param>
        public static void SetMetaFieldValue(this List<MetadataValue> metadataValues, string fieldName, string fieldValue, string fieldValueTexts,
            MetafieldTypeEnum metaFieldTypeEnum, List<MetaKeyValue> metaKeyValues)
        {
            // An empty name is ignored rather than added.
            if (string.IsNullOrEmpty(fieldName)) return;

            // A new list made here is local to this method, so when the list is null the value is
            // dropped and the caller sees nothing.
            if (metadataValues == null) metadataValues = new List<MetadataValue>();

            // Like the getters, this lookup ignores case, so setting "Code" when "code" exists
            // updates that entry.
            MetadataValue meta = metadataValues.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase));

            if (meta != null)
            {
                // Null arguments become empty on update, but are stored as null when a new entry
                // is added below.
                meta.FieldValues = fieldValue ?? string.Empty;
                meta.FieldValueTexts = fieldValueTexts ?? string.Empty;
                meta.FieldSelectionValues = metaKeyValues;
                meta.FieldType = metaFieldTypeEnum;
            }
            else
            {
                metadataValues.Add(new MetadataValue()
                {
                    FieldName = fieldName,
                    FieldValues = fieldValue,
                    FieldType = metaFieldTypeEnum,
                    FieldSelectionValues = metaKeyValues,
                    FieldValueTexts = fieldValueTexts
                });
            }
        }
    }
}
