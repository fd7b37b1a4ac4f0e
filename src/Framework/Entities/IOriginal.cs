namespace GALREVAN.Framework.Entities
{
    /// <summary>
    /// The owner that metadata and access rights belong to.
    /// </summary>
    public interface IOriginal
    {
        string OriginalId { get; }
        string OriginalType { get; }
    }
}
