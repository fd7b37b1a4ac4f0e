namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// A field value with the settings that say how it is shown, searched and edited.
    /// </summary>
    public class MetaField : MetadataValue
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string? DisplayName { get; set; }
        public string? FieldDisplayName { get; set; }
        public string? FieldValueType { get; set; }
        public string? DefaultValue { get; set; }
        public List<string>? RelatedFieldNames { get; set; }
        public int SortOrder { get; set; }
        public bool AllowNulls { get; set; }
        public bool AllowSearch { get; set; }
        public bool AllowToModify { get; set; }
        public bool AllowToView { get; set; }
        public bool IsMultipleLanguage { get; set; }
    }
}
