namespace GALREVAN.Framework.Entities.Metadata.Enums
{
    /// <summary>
    /// Kind of a field; a field set without a kind is Unknown.
    /// </summary>
    public enum MetafieldTypeEnum
    {
        Unknown = 0
    }
}
