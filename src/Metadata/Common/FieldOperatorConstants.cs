/*
 * Defines the operator codes a compare may carry; input is matched after upper-casing.
 */
namespace GALREVAN.Metadata.Common;

public static class FieldOperatorConstants
{
    public const string EQ = "EQ";
    public const string LT = "LT";
    public const string LE = "LE";
    public const string GT = "GT";
    public const string GE = "GE";
    public const string INCLUDE = "INCLUDE";
}
