namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// A group of filters. LinkCombineOperators joins the filters of the group; CombineOperators
    /// joins the group to the next one.
    /// </summary>
    public class MetadataFilterQuery
    {
        public List<MetadataFilterObject> Filters { get; set; } = new List<MetadataFilterObject>();
        public string? CombineOperators { get; set; }
        public string? LinkCombineOperators { get; set; }
    }
}
