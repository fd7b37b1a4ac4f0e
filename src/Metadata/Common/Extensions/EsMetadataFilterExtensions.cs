/*
 * Turns a request's metadata filter lists into a single NEST Elasticsearch query over
 * SearchDocument.Metadata. The public entry points fold a list of filter groups left to right.
 * BuildMetadataFilter builds each group from its filter objects, and BuildMetadataCompare builds
 * each filter object from its individual comparisons. At every level, an operator string equal to
 * "AND" makes a bool must of the children, and any other value, including null, makes a bool
 * should. The minimum-should-match value given at the top reaches only the INCLUDE match queries.
 */
using Nest;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.SearchService.Entities;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.Metadata.Common.Extensions
{
    public static class EsMetadataFilterExtensions
    {
        /// <summary>
        /// 动态构建MetaData数据查询条件
        /// </summary>
        public static QueryContainer BuildMetadataQuery(this IListMetadataFilterQuery queryObject)
        {
            if (queryObject.MetaDataQueries == null || !queryObject.MetaDataQueries.Any()) return null;
            // A null or empty list yields no query. Otherwise 70 is fixed as the
            // minimum-should-match for INCLUDE comparisons.
            return BuildMetadataQuery(queryObject.MetaDataQueries, 70);
        }


        /// <summary>
        /// 动态构建MetaData数据查询条件
        /// </summary>
        public static QueryContainer BuildMetadataQuery(this List<MetadataFilterQuery> queryMetaDataQueries, double queryMinimumShouldMatch)
        {
            // The list must hold at least one group, because index 0 is read without a check. The
            // overload above guarantees this.
            var preFilterQuery = queryMetaDataQueries[0];

            QueryContainer mustQuery = BuildMetadataFilter(preFilterQuery, queryMinimumShouldMatch);

            if (queryMetaDataQueries.Count >= 2)
            {
                for (int i = 1; i < queryMetaDataQueries.Count; i++)
                {
                    var curFilterObject = queryMetaDataQueries[i];

                    QueryContainer curCompareQuery = BuildMetadataFilter(curFilterObject, queryMinimumShouldMatch);

                    var groupQueries = new List<QueryContainer>() { mustQuery, curCompareQuery };

                    // The operator linking two groups comes from the earlier group, so the nesting
                    // is left-deep. For example, groups A(AND), B(OR), C give should(must(A, B),
                    // C). The last group's CombineOperators is never read.
                    if (preFilterQuery.CombineOperators == "AND")
                    {
                        mustQuery = new BoolQuery { Must = groupQueries };

                        preFilterQuery = curFilterObject;
                    }
                    else
                    {
                        mustQuery = new BoolQuery { Should = groupQueries };

                        preFilterQuery = curFilterObject;
                    }
                }
            }

            return mustQuery;
        }

        private static QueryContainer BuildMetadataFilter(this MetadataFilterQuery metadataFilterQuery, double queryMinimumShouldMatch)
        {
            if (metadataFilterQuery == null || metadataFilterQuery.Filters == null ||
                  !metadataFilterQuery.Filters.Any())
                return null;

            var compareList = new List<QueryContainer>();

            foreach (var metadataFilterObject in metadataFilterQuery.Filters)
            {
                // A null filter object makes BuildMetadataCompare return null, and that null is
                // added to the list as an entry rather than skipped.
                compareList.Add(metadataFilterObject.BuildMetadataCompare(queryMinimumShouldMatch));
            }

            if (metadataFilterQuery.LinkCombineOperators == "AND")
            {
                return new BoolQuery { Must = compareList };
            }

            return new BoolQuery { Should = compareList };
        }


        private static QueryContainer BuildMetadataCompare(this MetadataFilterObject metadataFilterObject, double queryMinimumShouldMatch)
        {
            if (metadataFilterObject == null || metadataFilterObject.Compare == null ||
                    !metadataFilterObject.Compare.Any())
                return null;

            var compareList = new List<QueryContainer>();
            foreach (var model in metadataFilterObject.Compare)
            {
                // The literal string "null" means the field must be missing. It becomes must_not
                // exists on Metadata plus FieldName and bypasses the operator switch.
                if (model.FieldValues == "null")
                {
                    compareList.Add(new BoolQuery
                    {
                        MustNot = new List<QueryContainer>
                        {
                            new ExistsQuery{ Field = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName)) }
                        }
                    });


                    continue;
                }

                var nestField = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName));

                // TEXT comparisons use the keyword subfield, so EQ and the range operators see the
                // unanalysed value. For example, FieldName author with EQ Li becomes a term query
                // on author.keyword under Metadata.
                if (model.DataType == "TEXT")
                {
                    nestField = Infer.Field<SearchDocument>(x => x.Metadata.Suffix(metadataFilterObject.FieldName).Suffix("keyword"));
                }

                // An operator outside the cases below adds nothing for that comparison.
                switch (model.FieldOperator)
                {
                    case "EQ":
                        compareList.Add(new TermQuery { Field = nestField, Value = model.FieldValues });

                        break;
                    case "LT":
                        // Each range operator sets exactly one bound, open or closed, taken from
                        // the raw FieldValues string.
                        compareList.Add(new TermRangeQuery { Field = nestField, LessThan = model.FieldValues });
                        break;
                    case "LE":
                        compareList.Add(new TermRangeQuery { Field = nestField, LessThanOrEqualTo = model.FieldValues });
                        break;
                    case "GT":
                        compareList.Add(new TermRangeQuery { Field = nestField, GreaterThan = model.FieldValues });
                        break;
                    case "GE":
                        compareList.Add(new TermRangeQuery { Field = nestField, GreaterThanOrEqualTo = model.FieldValues });
                        break;
                    case "INCLUDE":
                        // INCLUDE ignores the keyword switch and runs a match on the Metadata
                        // field itself. It wraps the value in asterisks, so abc becomes *abc*, and
                        // applies the caller's minimum-should-match.
                        compareList.Add(new MatchQuery
                        {
                            Field = Infer.Field<SearchDocument>(x =>
                                    x.Metadata.Suffix(metadataFilterObject.FieldName)),
                            Query = $"*{model.FieldValues}*",
                            MinimumShouldMatch = queryMinimumShouldMatch
                        });

                        break;
                }
            }

            // Comparisons inside one filter object are joined by that object's own
            // LinkCombineOperators. If no comparison was added, the bool has an empty clause list.
            if (metadataFilterObject.LinkCombineOperators == "AND")
            {
                return new BoolQuery { Must = compareList };
            }

            return new BoolQuery { Should = compareList };
        }
    }
}
