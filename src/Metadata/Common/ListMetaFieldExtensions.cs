using System.Linq;
using System.Collections.Generic;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Metadata.Common
{
    /// <summary>
    /// Read and write helpers for a list of fields, keyed by field name.
    /// </summary>
    public static class ListMetaFieldExtensions
    {
        /// <summary>
        /// Lấy giá trị của 1 metafield từ list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetMetaFieldValue(this List<MetaField> metaFields, string fieldName)
        {
            // Name lookup ignores case and takes the first match; a missing field gives an empty
            // string.
            return metaFields.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase))?.FieldValues ?? string.Empty;
        }
        /// <summary>
        /// Lấy giá trị text của 1 metafield từ list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string GetMetaFieldValueText(this List<MetaField> metaFields, string fieldName)
        {
            return metaFields.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase))?.FieldValueTexts ?? string.Empty;
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string fieldValue)
        {
            // Resets the sort order to 0, the text to empty and the type to Unknown.
            SetMetaFieldValue(metaFields, fieldName, fieldValue, string.Empty, 0);
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="fieldValueTexts"></param>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string fieldValue, string fieldValueTexts, int order)
        {
            SetMetaFieldValue(metaFields, fieldName, fieldValue, fieldValueTexts, MetafieldTypeEnum.Unknown, new List<MetaKeyValue>(), order);
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="fieldValueTexts"></param>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string fieldValue, string fieldValueTexts, MetafieldTypeEnum metaFieldTypeEnum, int order)
        {
            SetMetaFieldValue(metaFields, fieldName, fieldValue, fieldValueTexts, metaFieldTypeEnum, new List<MetaKeyValue>(), order);
        }
        /// <summary>
        /// Set giá trị vào metafield của list metafield
        /// </summary>
        /// <param name="metaFields"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <param name="fieldValueTexts"></param>
        /// <param name="metaFieldTypeEnum"></param>
        /// <param name="metaKeyValues"></param>
        public static void SetMetaFieldValue(this List<MetaField> metaFields, string fieldName, string fieldValue, string fieldValueTexts,
            MetafieldTypeEnum metaFieldTypeEnum, List<MetaKeyValue> metaKeyValues, int order)
        {
            // An empty name is ignored.
            if (string.IsNullOrEmpty(fieldName)) return;

            // A list created here is never returned, so a null input list receives nothing.
            if (metaFields == null) metaFields = new List<MetaField>();

            // Ignores case, like the getters, so names differing only in case update one field.
            MetaField meta = metaFields.FirstOrDefault(x => x.FieldName.Equals(fieldName, System.StringComparison.OrdinalIgnoreCase));

            if (meta != null)
            {
                meta.FieldValues = fieldValue ?? string.Empty;
                meta.FieldValueTexts = fieldValueTexts ?? string.Empty;
                meta.SortOrder = order;
                meta.FieldSelectionValues = metaKeyValues;
                meta.FieldType = metaFieldTypeEnum;
            }
            else
            {
                // New fields are visible, searchable, modifiable and nullable by default; nulls
                // are stored as given, not replaced with empty.
                metaFields.Add(new MetaField()
                {
                    FieldName = fieldName,
                    FieldValues = fieldValue,
                    FieldType = metaFieldTypeEnum,
                    FieldSelectionValues = metaKeyValues,
                    FieldValueTexts = fieldValueTexts,
                    SortOrder = order,
                    AllowNulls = true,
                    AllowSearch = true,
                    AllowToModify = true,
                    AllowToView = true
                });
            }
        }

        /// <summary>
        /// Set giá trị vào key value
        /// </summary>
        /// <param name="metaKeyValues"></param>
        /// <param name="code"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="order"></param>
        public static void SetMetaKeyValue(this List<MetaKeyValue> metaKeyValues, string code, string key, string value, int order)
        {
            // Entries are keyed by Code, compared case sensitively; an empty code is ignored.
            if (string.IsNullOrEmpty(code)) return;

            // A list created here is never returned, so a null input list receives nothing.
            if (metaKeyValues == null) metaKeyValues = new List<MetaKeyValue>();

            MetaKeyValue item = metaKeyValues.FirstOrDefault(x => x.Code == code);

            if (item != null)
            {
                item.Key = key ?? string.Empty;
                item.Value = value ?? string.Empty;
                item.Order = order;                
            }
            else
            {
                metaKeyValues.Add(new MetaKeyValue()
                {
                    Code = code,
                    Key = key ?? string.Empty,
                    Value = value ?? string.Empty,
                    Order = order
                });
            }
        }

        
    }
}
