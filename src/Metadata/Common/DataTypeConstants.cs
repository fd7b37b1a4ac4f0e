/*
 * Defines the data type codes that pick which value column a metadata compare uses.
 */
namespace GALREVAN.Metadata.Common;

public static class DataTypeConstants
{
    public const string Text = "TEXT";
    public const string Number = "NUMBER";
    public const string Date = "DATE";
    public const string List = "LIST";
}
