/*
 * Turns lists of metadata filter groups into a SQL Server WHERE fragment and puts every field name
 * and value into a parameter dictionary the caller supplies. The public entry joins one condition
 * per group. Each group's condition is an OPENJSON subquery over a JSON column found on T by
 * reflection, and it counts the rows that match any of the group's filters. Each filter becomes
 * clauses on FieldName and a typed FieldValues. Parameter names carry the group, filter and
 * compare indexes, so the dictionary must not already hold them, because Dictionary.Add throws on
 * a duplicate key.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GALREVAN.Metadata.Business.MetadataFilterHelper
{
    public static class MetadataFilterExtensions
    {
        /// <summary>
        /// Does the same as the list overload, run on the query object's MetaDataQueries.
        /// </summary>
        public static string BuildMetadataQuery<T>(this IListMetadataFilterQuery queryObject, Dictionary<string, object> conditionParameters)
        {
            return BuildMetadataQuery<T>(queryObject.MetaDataQueries, conditionParameters);
        }

        /// <summary>
        /// Returns an empty string when no group yields a condition, including when T has none of
        /// the recognised metadata columns. Each group's own CombineOperators joins it to the group
        /// after it, so the last group's operator is never used.
        /// </summary>
        public static string BuildMetadataQuery<T>(this List<MetadataFilterQuery> metadataFilterQueries, Dictionary<string, object> conditionParameters)
        {
            string whereCondition = "";
            // Counts only the groups that produced a condition, so group numbers in parameter
            // names run without gaps from 0.
            int index = 0;
            // Only groups with filters produce a condition; the last of them takes no operator.
            int groupsWithFilters = metadataFilterQueries.Count(x => x.Filters.Any());
            foreach(var metadataFilterQuery in metadataFilterQueries)
            {
                var condition = BuildMetadataFilterCondition<T>(index, metadataFilterQuery, conditionParameters);
                if (!string.IsNullOrEmpty(condition))
                {
                    // Example: for groups A, B (no filters) and C, with A's operator AND,
                    // groupsWithFilters is 2. A at index 0 appends "(A) AND ", B is skipped, and C
                    // at index 1 matches 2 and is appended bare, giving "(A) AND C".
                    if (groupsWithFilters == index + 1)
                    {
                        whereCondition += condition;
                        break;
                    }
                    whereCondition += $"({condition}) {GetCombineOperator(metadataFilterQuery.CombineOperators)} ";
                    index++;
                }
            }
            return whereCondition;
        }

        /// <summary>
        /// Returns empty before adding any parameter when the group has no filters or T has no
        /// metadata column, which is why the caller can pass the same index to the next group.
        /// </summary>
        private static string BuildMetadataFilterCondition<T>(int indexFilterQuery, MetadataFilterQuery metadataFilterQuery, Dictionary<string, object> parameters)
        {
            if (!metadataFilterQuery.Filters.Any())
            {
                return "";
            }
            string metadataFieldName = string.Empty;


            // Picks the column by priority: implementing IMetadataContent wins, then a
            // MetadataJson property, then MetadataContentJson.
            if (typeof(T).GetInterfaces().Any(x => x == typeof(IMetadataContent)))
            {
                metadataFieldName = "MetadataContent";
            }
            else if(typeof(T).GetProperties().Any(x => x.Name == "MetadataJson"))
            {
                metadataFieldName = "MetadataJson";
            }
            else if (typeof(T).GetProperties().Any(x => x.Name == "MetadataContentJson"))
            {
                metadataFieldName = "MetadataContentJson";
            }

            if (string.IsNullOrEmpty(metadataFieldName))
            {
                return "";
            }

            string compareString = "";
            for (int i = 0; i < metadataFilterQuery.Filters.Count; i++)
            {
                var condition = BuildConditionCompare(indexFilterQuery, i, metadataFilterQuery.Filters[i], parameters);
                if (i < metadataFilterQuery.Filters.Count - 1)
                {

                    compareString += $"({condition}) OR ";
                }
                else
                {
                    compareString += $"({condition})";
                }
            }
            // Each OPENJSON row is one field, so the subquery counts the rows that match any
            // filter. If LinkCombineOperators is exactly "AND", the count must reach the filter
            // count, so 3 filters need 3 matching rows; otherwise one matching row is enough. Any
            // other spelling, lowercase included, gives 1.
            parameters.Add($"@GroupCheck_{indexFilterQuery}", metadataFilterQuery.LinkCombineOperators == "AND" ? metadataFilterQuery.Filters.Count.ToString() : "1");
            compareString = compareString.Any() ? $"WHERE {compareString}" : "";


            // Reads the column as an array of objects with FieldName and FieldValues, each cut to
            // nvarchar(100) before comparing.
            return $"(SELECT COUNT(*) FROM OPENJSON([{metadataFieldName}]) WITH (FieldName nvarchar(100) '$.FieldName',FieldValues nvarchar(100) '$.FieldValues') {compareString}) >= @GroupCheck_{indexFilterQuery}";
        }

        /// <summary>
        /// Builds one clause per Compare entry on the same field and joins them with the filter's
        /// LinkCombineOperators. For example, GE 10 and LE 20 joined by AND match a row whose value
        /// lies between 10 and 20. Returns empty when Compare is empty.
        /// </summary>
        private static string BuildConditionCompare(int indexFilterQuery, int indexFilter, MetadataFilterObject metadataFilterObject, Dictionary<string, object> parameters)
        {
            var condition = "";
            for (int indexCompare = 0; indexCompare < metadataFilterObject.Compare.Count; indexCompare++)
            {
                switch (metadataFilterObject.Compare[indexCompare].DataType.ToUpper())
                {
                    // Convert.ToDateTime parses the value on the C# side and throws if it cannot
                    // be read. On the SQL side TRY_CONVERT gives NULL for stored values it cannot
                    // parse, so those rows never match.
                    case "DATE":
                        parameters.Add($"@FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.FieldName);
                        parameters.Add($"@FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare}", Convert.ToDateTime(metadataFilterObject.Compare[indexCompare].FieldValues));
                        condition += $"(FieldName = @FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare} AND TRY_CONVERT(datetime,FieldValues) {GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator)} @FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare})";
                        break;
                    // Works like DATE but as int, so stored values that are not whole numbers
                    // convert to NULL and fail the comparison.
                    case "NUMBER":
                        parameters.Add($"@FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.FieldName);
                        parameters.Add($"@FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare}", Convert.ToInt32(metadataFilterObject.Compare[indexCompare].FieldValues));
                        condition += $"(FieldName = @FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare} AND TRY_CONVERT(int,FieldValues) {GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator)} @FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare})";
                        break;
                    case "TEXT":
                        parameters.Add($"@FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.FieldName);
                        // INCLUDE maps to LIKE, so its value is wrapped in % to match anywhere in
                        // the text.
                        parameters.Add($"@FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare}", GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator) == "LIKE" ? "%" + metadataFilterObject.Compare[indexCompare].FieldValues + "%" : metadataFilterObject.Compare[indexCompare].FieldValues);
                        condition += $"(FieldName = @FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare} AND FieldValues {GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator)} @FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare})";
                        break;
                    // Always wraps LIST values in %, whatever the operator, so with INCLUDE they
                    // match the item anywhere in the stored text.
                    case "LIST":
                        parameters.Add($"@FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.FieldName);
                        parameters.Add($"@FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare}", "%" + metadataFilterObject.Compare[indexCompare].FieldValues + "%");
                        condition += $"(FieldName = @FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare} AND FieldValues {GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator)} @FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare})";
                        break;
                    // Compares the raw value as text for any data type not named above.
                    default:
                        parameters.Add($"@FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.FieldName);
                        parameters.Add($"@FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare}", metadataFilterObject.Compare[indexCompare].FieldValues);
                        condition += $"(FieldName = @FieldName_{indexFilterQuery}_{indexFilter}_{indexCompare} AND FieldValues {GetFieldOperator(metadataFilterObject.Compare[indexCompare].FieldOperator)} @FieldValue_{indexFilterQuery}_{indexFilter}_{indexCompare})";
                        break;
                }
                if (indexCompare < metadataFilterObject.Compare.Count - 1)
                {
                    condition += $" {GetCombineOperator(metadataFilterObject.LinkCombineOperators)} ";
                }
                
            }
            
            return condition;
        }

        private static string GetCombineOperator(string combineOperator)
        {
            // Yields AND for null, blank or anything but OR; OR is matched in any case and with
            // spaces trimmed.
            return string.Equals(combineOperator?.Trim(), "OR", StringComparison.OrdinalIgnoreCase) ? "OR" : "AND";
        }

        private static string GetFieldOperator(string fieldOperator)
        {
            // Matches codes in any case; an unknown code falls back to equality.
            switch(fieldOperator.ToUpper())
            {
                case "GE":
                    return ">=";
                case "LE":
                    return "<=";
                case "EQ":
                    return "=";
                case "NEQ":
                    return "<>";
                case "LT":
                    return "<";
                case "GT":
                    return ">";
                case "INCLUDE":
                    return "LIKE";
                default:
                    return "=";
            }
        }
    }
}
