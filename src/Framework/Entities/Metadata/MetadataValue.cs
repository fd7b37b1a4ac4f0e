using GALREVAN.Framework.Entities.Metadata.Enums;

namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// A named field value with its display text and selection values.
    /// </summary>
    public class MetadataValue
    {
        public string? FieldName { get; set; }
        public string? FieldValues { get; set; }
        public string? FieldValueTexts { get; set; }
        public MetafieldTypeEnum FieldType { get; set; }
        public List<MetaKeyValue>? FieldSelectionValues { get; set; }
    }
}
