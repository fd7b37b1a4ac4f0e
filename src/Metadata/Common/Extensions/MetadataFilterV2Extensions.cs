/*
 * Builds a SQL WHERE fragment that keeps rows of an entity table only when their rows in
 * [MetadataEntity] match the given metadata filters, and fills a parameter dictionary with the
 * values that fragment refers to. Each filter query becomes a COUNT subquery tied to the outer
 * table's [Key] property through the PrefixTable alias. Inside a query the filters are ORed, and
 * the row count is checked against a threshold for that query. Compares inside a filter are typed
 * by their DataType to pick the value column and are joined with the filter's link operator.
 * Parameter names carry the query, filter and compare indexes, so they stay distinct within one
 * build.
 */
using GALREVAN.Metadata.Models.Query;
using System.Data;
using System.Reflection;

namespace GALREVAN.Metadata.Common.Extensions;

public static class MetadataFilterV2Extensions
{
    /// <summary>
    /// Unwraps MetaDataQueries and builds the same SQL and parameters as the list overload.
    /// </summary>
    public static string BuildMetadataV2Query<T>(this IListMetadataFilterQuery listFilterQuery,Dictionary<string, object> conditionParameters)
    {
        return BuildMetadataV2Query<T>(listFilterQuery.MetaDataQueries,conditionParameters);
    }

    public static string BuildMetadataV2Query<T>(this List<MetadataFilterQuery> filterQueries, Dictionary<string, object> conditionParameters)
    {
        var entityType = typeof(T);
        var properties = entityType.GetProperties();
        // The first property marked [Key] links entity rows to [OriginalId]; without one the
        // method throws before writing to the dictionary.
        var keyProperty = properties.FirstOrDefault(x => x.IsDefined(typeof(System.ComponentModel.DataAnnotations.KeyAttribute)));
        string? primaryName = keyProperty?.Name;
        if (string.IsNullOrEmpty(primaryName))
        {
            throw new MissingPrimaryKeyException("TKeyNotFound");
        }

        string strWhere = string.Empty;
        for (int i = 0; i < filterQueries.Count; i++)
        {
            string itemCompare = BuildMetadataFilter(i, filterQueries[i], conditionParameters);
            if (itemCompare != string.Empty)
            {
                string groupCheckField = "@GroupCheck_" + i;
                // An AND group needs every filter to match, so the count of matching metadata rows
                // must reach the count of filters that have compares; for example, three filters
                // need three rows. Any other link needs only one.
                string groupCheckValue = filterQueries[i].LinkCombineOperators == "AND" ? filterQueries[i].Filters.Count(x => x.Compare?.Count > 0).ToString() : "1";
                // Dictionary.Add throws on a repeated name, so the dictionary must not already
                // hold parameters from another build.
                conditionParameters.Add(groupCheckField, groupCheckValue);

                // The link before query i comes from the CombineOperators of query i-1; a null or
                // unknown value gives no operator.
                string prefix = i == 0 ? string.Empty : GetCombineOperator(filterQueries[i - 1].CombineOperators);

                strWhere += @$"{prefix} ((SELECT COUNT(1) FROM [MetadataEntity] " +
                                 $"WHERE " +
                                 $"[ApplicationId] = @ApplicationId AND " +
                                 $"[OriginalId] = TRY_CONVERT(nvarchar(50),PrefixTable.[{primaryName}]) AND " +
                                 $"[OriginalType] = @OriginalType AND " +
                                 $"({itemCompare})) >= {groupCheckField}) ";
            }
        }
        if (strWhere == string.Empty)
        {
            return string.Empty;
        }
        // TryAdd keeps any @OriginalType the caller already set; otherwise the entity type's short
        // name is used.
        conditionParameters.TryAdd("@OriginalType", entityType.Name);
        return strWhere;
    }

    private static string BuildMetadataFilter(int indexQuery,MetadataFilterQuery filterQuery, Dictionary<string, object> conditionParameters)
    {
        if (filterQuery.Filters == null || !filterQuery.Filters.Any())
        {
            return string.Empty;
        }
        string strWhere = string.Empty;
        for (int i = 0;i<filterQuery.Filters.Count;i++)
        {
            string strFilter = BuildMetadataCompare(indexQuery, i,filterQuery.Filters[i], conditionParameters);
            if (strFilter != string.Empty)
            {
                strWhere += "OR (" + strFilter + ") ";
            }
        }
        if (strWhere == string.Empty)
        {
            return strWhere;
        }
        // Cuts the leading "OR ", so filters A and B turn "OR (A) OR (B) " into "(A) OR (B) ".
        return strWhere.Substring(3, strWhere.Length - 3);
    }

    private static string BuildMetadataCompare(int indexQuery,int indexFilter,MetadataFilterObject filterObject, Dictionary<string, object> conditionParameters)
    {
        string strWhere = string.Empty;
        // A null Compare makes the loop condition false, so that filter yields an empty string.
        for(int i=0;i < filterObject.Compare?.Count;i++)
        {
            strWhere += BuildCompare(indexQuery, indexFilter, i, filterObject, conditionParameters);
        }
        if(string.IsNullOrEmpty(strWhere))
        {
            return strWhere;
        }
        // Each compare begins with the link operator and a space; both are cut from the first.
        return strWhere.Substring(GetCombineOperator(filterObject.LinkCombineOperators).Length + 1);
    }

    private static string BuildCompare(int indexQuery,int indexFilter, int indexCompare, MetadataFilterObject filterObject, Dictionary<string, object> conditionParameters)
    {
        // For query 0, filter 1 and compare 2 this gives @FieldValues_0_1_2.
        string valueField = $"@FieldValues_{indexQuery}_{indexFilter}_{indexCompare}";
        string metaNameField = $"@MetaFieldName_{indexQuery}_{indexFilter}_{indexCompare}";
        string condition = $"[MetaFieldName] = {metaNameField}";
        string oper = GetOperator(filterObject.Compare[indexCompare].FieldOperator);
        // This is added before the value is converted, so a conversion that fails below leaves
        // this name in the dictionary.
        conditionParameters.Add(metaNameField, filterObject.FieldName);
        string item;
        // DataType picks the typed column and how FieldValues is converted; DATE, NUMBER and GUID
        // throw on text that does not parse.
        switch (filterObject.Compare[indexCompare].DataType.ToUpper())
        {
            case DataTypeConstants.Date:
                item = $" ({condition} AND [DateTimeValue] {oper} {valueField}) ";
                conditionParameters.Add(valueField, Convert.ToDateTime(filterObject.Compare[indexCompare].FieldValues));
                break;
            case DataTypeConstants.Number:
                item = $" ({condition} AND [DoubleValue] {oper} {valueField}) ";
                conditionParameters.Add(valueField, Convert.ToDouble(filterObject.Compare[indexCompare].FieldValues));
                break;
            case MetadataColumnNamesContants.Guid:
                item = $" ({condition} AND [GuidValue] {oper} {valueField}) ";
                conditionParameters.Add(valueField, Guid.Parse(filterObject.Compare[indexCompare].FieldValues));
                break;
            default:
                if (filterObject.Compare[indexCompare].DataType.ToUpper() == DataTypeConstants.List || oper == MetadataOperatorConstants.Like)
                {
                    // A LIST value, or any value compared with INCLUDE (LIKE), is wrapped in % on
                    // both sides, so a LIKE compare matches it anywhere in the stored text.
                    item = $" ({condition} AND [FieldValues] {oper} N'%' + {valueField} + '%') ";
                }
                else
                {
                    item = $" ({condition} AND [FieldValues] {oper} {valueField}) ";
                }
                conditionParameters.Add(valueField, filterObject.Compare[indexCompare].FieldValues);
                break;
        }
        // The link operator goes in front so that BuildMetadataCompare can join compares and cut
        // it from the first one.
        return GetCombineOperator(filterObject.LinkCombineOperators) + " " + item;
    }

    private static string GetCombineOperator(string? combineOperator)
    {
        // Trims and uppercases the text, so " or " maps to OR; null or any other text gives an
        // empty string.
        switch (combineOperator?.Trim().ToUpper())
        {
            case "AND":
                return "AND";
            case "OR":
                return "OR";
            default:
                return string.Empty;
        }
    }

    private static string GetOperator(string fieldOperator)
    {
        // Maps the operator code to SQL, so "ge" gives " >=". INCLUDE becomes LIKE, and unknown
        // codes fall back to "=".
        switch (fieldOperator.ToUpper())
        {
            case FieldOperatorConstants.GE:
                return " >=";
            case FieldOperatorConstants.LE:
                return " <=";
            case FieldOperatorConstants.EQ:
                return " =";
            case MetadataOperatorConstants.NotEqual:
                return " <>";
            case FieldOperatorConstants.LT:
                return " <";
            case FieldOperatorConstants.GT:
                return " >";
            case FieldOperatorConstants.INCLUDE:
                return MetadataOperatorConstants.Like;
            default:
                return "=";
        }
    }

}
