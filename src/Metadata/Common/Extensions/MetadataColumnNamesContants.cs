/*
 * Reuses the shared data type codes and adds GUID, which sends a metadata compare to the GuidValue
 * column.
 */
namespace GALREVAN.Metadata.Common.Extensions;

public static class MetadataColumnNamesContants
{
    public const string Date = DataTypeConstants.Date;
    public const string Text = DataTypeConstants.Text;
    public const string Number = DataTypeConstants.Number;
    public const string Guid = "GUID";
    public const string List = DataTypeConstants.List;
}
