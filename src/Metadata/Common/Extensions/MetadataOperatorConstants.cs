/*
 * Defines the metadata operator codes, mostly reusing the shared field operator codes. It adds
 * NEQ, which becomes SQL not-equal, and LIKE, the SQL operator that INCLUDE is turned into when
 * the query is built.
 */
namespace GALREVAN.Metadata.Common.Extensions;

public static class MetadataOperatorConstants
{
    public const string GreaterEqual = FieldOperatorConstants.GE;//GreaterEqual
    public const string LessEqual = FieldOperatorConstants.LE; //LessEqual
    public const string Equal = FieldOperatorConstants.EQ; //Equal
    public const string NotEqual = "NEQ"; //NotEqual
    public const string LessThan = FieldOperatorConstants.LT; //LessThan
    public const string GreaterThan = FieldOperatorConstants.GT; //GreaterThan
    public const string Include = FieldOperatorConstants.INCLUDE; //Include
    public const string Like = "LIKE"; //Like
}
