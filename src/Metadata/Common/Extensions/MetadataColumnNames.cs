/*
 * Five metadata column kinds as uppercase compile-time string constants, compiled into each
 * caller.
 */
namespace GALREVAN.Metadata.Common.Extensions;

public static class MetadataColumnNames
{
    public const string Date = "DATE";
    public const string Text = "TEXT";
    public const string Number = "NUMBER";
    public const string Guid = "GUID";
    public const string List = "LIST";
}
