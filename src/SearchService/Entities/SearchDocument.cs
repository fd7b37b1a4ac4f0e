namespace GALREVAN.SearchService.Entities
{
    /// <summary>
    /// A document of the search index; its metadata is indexed under metadata.&lt;FieldName&gt;.
    /// </summary>
    public class SearchDocument
    {
        public Dictionary<string, object>? Metadata { get; set; }
    }
}
