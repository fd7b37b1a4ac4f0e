namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// An object that carries its metadata as a list of field values.
    /// </summary>
    public interface IMetadataContentObjs
    {
        List<MetadataValue> MetadataContentObjs { get; }
    }
}
