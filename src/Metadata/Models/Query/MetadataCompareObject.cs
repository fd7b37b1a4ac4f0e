namespace GALREVAN.Metadata.Models.Query
{
    /// <summary>
    /// One comparison: a data type (TEXT, NUMBER, DATE, GUID, LIST), an operator code (EQ, NEQ,
    /// LT, LE, GT, GE, INCLUDE) and the value as text.
    /// </summary>
    public class MetadataCompareObject
    {
        public string DataType { get; set; } = string.Empty;
        public string FieldOperator { get; set; } = string.Empty;
        public string? FieldValues { get; set; }
    }
}
