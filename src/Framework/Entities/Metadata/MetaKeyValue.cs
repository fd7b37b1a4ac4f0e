namespace GALREVAN.Framework.Entities.Metadata
{
    /// <summary>
    /// One selectable value of a field, keyed by Code.
    /// </summary>
    public class MetaKeyValue
    {
        public string? Code { get; set; }
        public string? Key { get; set; }
        public string? Value { get; set; }
        public int Order { get; set; }
    }
}
