namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// Marks a type whose metadata is kept as JSON in its MetadataContent column.
    /// </summary>
    public interface IMetadataContent
    {
    }
}
