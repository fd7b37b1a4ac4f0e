/*
 * Holds one stored field row and builds it from a MetaField: the constructor copies the field's
 * settings, writes its related names and selection values as JSON text, and fills typed value
 * columns by parsing FieldValues. Reading back goes the other way through two computed properties
 * that deserialize that JSON on each access. The parameterless constructor leaves every column at
 * its default for a mapper to fill.
 */
using System.Text.Json;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Metadata.Entities
{
    /// <summary>
    /// One row of the metadata table: one field of one owner.
    /// </summary>
    public class MetadataEntity
    {
        public MetadataEntity()
        {
        }

        /// <summary>
        /// Copies the field, keeps its selection values and related names as JSON, and fills the
        /// typed value columns from FieldValues where the text parses as that type.
        /// </summary>
        public MetadataEntity(Guid applicationId, string originalId, string originalType, MetaField metaField, bool isMetadataContent)
        {
            ApplicationId = applicationId;
            OriginalId = originalId;
            OriginalType = originalType;
            IsMetadataContent = isMetadataContent;
            MetadataId = metaField.Id;
            ParentId = metaField.ParentId;
            // FieldName is kept under the name MetaFieldName.
            MetaFieldName = metaField.FieldName;
            FieldDisplayName = metaField.FieldDisplayName;
            FieldValueType = metaField.FieldValueType;
            DisplayName = metaField.DisplayName;
            FieldType = metaField.FieldType;
            FieldValueTexts = metaField.FieldValueTexts;
            FieldValues = metaField.FieldValues;
            DefaultValue = metaField.DefaultValue;
            // Serializing a null list gives the text "null", not a null column; FromJson turns
            // "null" back into null, so a missing list round-trips as missing.
            RelatedFieldNameJson = JsonSerializer.Serialize(metaField.RelatedFieldNames);
            FieldSelectionValueJson = JsonSerializer.Serialize(metaField.FieldSelectionValues);
            // The int SortOrder goes to Sort; the string SortOrder property stays null, as do
            // IsCultureSpecific and LanguageName, and Id stays Guid.Empty.
            Sort = metaField.SortOrder;
            AllowNulls = metaField.AllowNulls;
            AllowSearch = metaField.AllowSearch;
            AllowToView = metaField.AllowToView;
            AllowToModify = metaField.AllowToModify;
            IsMultipleLanguage = metaField.IsMultipleLanguage;

            // StringValue always gets the text, and each parse below is tried on its own, so one
            // text can fill several typed columns; text that matches no type, such as
            // "urgent;export", or a null FieldValues leaves them all null.
            StringValue = FieldValues;
            // bool.TryParse accepts only true or false, ignoring case and surrounding spaces, so
            // "1" sets DoubleValue but not BooleanValue.
            if (bool.TryParse(FieldValues, out var booleanValue)) BooleanValue = booleanValue;
            // double and DateTime parse with the current culture, so the value a text such as
            // "1,5" gives DoubleValue depends on the machine's culture.
            if (double.TryParse(FieldValues, out var doubleValue)) DoubleValue = doubleValue;
            if (DateTime.TryParse(FieldValues, out var dateTimeValue)) DateTimeValue = dateTimeValue;
            if (Guid.TryParse(FieldValues, out var guidValue)) GuidValue = guidValue;
        }

        public Guid Id { get; set; }
        public bool IsMetadataContent { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid MetadataId { get; set; }
        public string OriginalId { get; set; } = string.Empty;
        public string OriginalType { get; set; } = string.Empty;
        public string? MetaFieldName { get; set; }
        public string? FieldDisplayName { get; set; }
        public string? FieldValueType { get; set; }
        public string? DisplayName { get; set; }
        public Guid? ParentId { get; set; }
        public MetafieldTypeEnum FieldType { get; set; }
        public bool IsCultureSpecific { get; set; }
        public string? LanguageName { get; set; }
        public bool? BooleanValue { get; set; }
        public double? DoubleValue { get; set; }
        public DateTime? DateTimeValue { get; set; }
        public string? StringValue { get; set; }
        public Guid? GuidValue { get; set; }
        public string? FieldValueTexts { get; set; }
        public string? FieldValues { get; set; }
        public string? DefaultValue { get; set; }
        public string? RelatedFieldNameJson { get; set; }
        public string? FieldSelectionValueJson { get; set; }
        public string? SortOrder { get; set; }
        public int Sort { get; set; }
        public bool AllowNulls { get; set; }
        public bool AllowSearch { get; set; }
        public bool AllowToView { get; set; }
        public bool AllowToModify { get; set; }
        public bool IsMultipleLanguage { get; set; }

        /// <summary>
        /// Each read deserializes the JSON afresh, so changing the returned list leaves the entity
        /// unchanged; a null or empty column gives null without calling the deserializer.
        /// </summary>
        public List<string>? RelatedFieldNames => FromJson<List<string>>(RelatedFieldNameJson);
        public List<MetaKeyValue>? FieldSelectionValues => FromJson<List<MetaKeyValue>>(FieldSelectionValueJson);

        private static T? FromJson<T>(string? json)
        {
            return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
        }
    }
}
