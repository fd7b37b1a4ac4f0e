namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// The comparisons on one field, joined by LinkCombineOperators.
    /// </summary>
    public class MetadataFilterObject
    {
        public string? FieldName { get; set; }
        public List<MetadataCompareObject> Compare { get; set; } = new List<MetadataCompareObject>();
        public string? LinkCombineOperators { get; set; }
    }
}
