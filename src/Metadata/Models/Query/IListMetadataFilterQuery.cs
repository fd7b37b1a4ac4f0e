namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// A caller's query that carries metadata filter groups.
    /// </summary>
    public interface IListMetadataFilterQuery
    {
        List<MetadataFilterQuery> MetaDataQueries { get; }
    }
}
