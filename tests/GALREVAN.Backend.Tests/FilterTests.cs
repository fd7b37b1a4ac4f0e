/*
 * Checks three builders that turn metadata filter groups into a query: a SQL condition over a JSON
 * column, a SQL condition that counts matching MetadataEntity rows, and an Elasticsearch bool
 * query. The small nested classes act as the caller's query and entity types, and the builders
 * take the JSON column or key column from them. The SQL tests assert on fragments of the generated
 * text and on the parameter dictionary the builder fills. Parameter names end in group, filter and
 * compare indexes, so @FieldName_0_1_0 is compare 0 of filter 1 in group 0. The Elasticsearch
 * query is serialised with NEST and compared as a whole.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using Elasticsearch.Net;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Business.MetadataFilterHelper;
using GALREVAN.Metadata.Common.Extensions;
using GALREVAN.Metadata.Models.Query;
using Nest;

namespace GALREVAN.Backend.Tests;

public class FilterTests
{
    /// <summary>
    /// Minimal IListMetadataFilterQuery that holds the filter groups passed to the builders.
    /// </summary>
    private class Query : IListMetadataFilterQuery
    {
        public List<MetadataFilterQuery> MetaDataQueries { get; } = new List<MetadataFilterQuery>();
    }

    private class Content : IMetadataContent
    {
    }

    /// <summary>
    /// Its MetadataJson property becomes the OPENJSON column. Having no [Key], it makes the
    /// row-counting builder throw.
    /// </summary>
    private class JsonDocument
    {
        public string? MetadataJson { get; set; }
    }

    private class Document
    {
        [Key]
        public Guid DocumentId { get; set; }
    }

    /// <summary>
    /// Builds one field filter. Each tuple becomes one compare, and link is the operator that joins
    /// that filter's compares.
    /// </summary>
    private static MetadataFilterObject Filter(string name, string? link, params (string DataType, string Operator, string Value)[] compares)
    {
        return new MetadataFilterObject
        {
            FieldName = name,
            LinkCombineOperators = link,
            Compare = compares.Select(x => new MetadataCompareObject { DataType = x.DataType, FieldOperator = x.Operator, FieldValues = x.Value }).ToList()
        };
    }

    /// <summary>
    /// Group 0 covers DATE and NUMBER compares and group 1 covers TEXT and LIST, so one query
    /// reaches four data types.
    /// </summary>
    private static Query TwoGroups()
    {
        var query = new Query();
        query.MetaDataQueries.Add(new MetadataFilterQuery
        {
            CombineOperators = "OR",
            LinkCombineOperators = "AND",
            Filters = { Filter("Published", "AND", ("DATE", "GE", "2024-01-31")), Filter("Count", "AND", ("NUMBER", "NEQ", "5")) }
        });
        query.MetaDataQueries.Add(new MetadataFilterQuery
        {
            LinkCombineOperators = "OR",
            Filters = { Filter("Title", "AND", ("TEXT", "INCLUDE", "abc")), Filter("Tags", "AND", ("LIST", "EQ", "x")) }
        });
        return query;
    }

    [Fact]
    public void BuildMetadataQuery_CountsMatchesPerGroup_OverTheJsonColumn()
    {
        var parameters = new Dictionary<string, object>();
        var query = TwoGroups();
        // A group with no filters. The EndsWith check below shows it adds no clause.
        query.MetaDataQueries.Add(new MetadataFilterQuery { CombineOperators = "OR" });

        var condition = query.BuildMetadataQuery<Content>(parameters);

        // Each group becomes a count of matching OPENJSON entries, compared against that group's
        // @GroupCheck threshold.
        Assert.StartsWith("((SELECT COUNT(*) FROM OPENJSON([MetadataContent])", condition);
        Assert.Contains(") >= @GroupCheck_0) OR (SELECT COUNT(*)", condition);
        // DATE values are converted with TRY_CONVERT(datetime), and the parameter is a DateTime
        // parsed from "2024-01-31".
        Assert.Contains("(FieldName = @FieldName_0_0_0 AND TRY_CONVERT(datetime,FieldValues) >= @FieldValue_0_0_0)", condition);
        // NUMBER converts to int and NEQ becomes <>. "5" is stored as the int 5.
        Assert.Contains("(FieldName = @FieldName_0_1_0 AND TRY_CONVERT(int,FieldValues) <> @FieldValue_0_1_0)", condition);
        Assert.Contains("(FieldName = @FieldName_1_0_0 AND FieldValues LIKE @FieldValue_1_0_0)", condition);
        Assert.Contains("(FieldName = @FieldName_1_1_0 AND FieldValues = @FieldValue_1_1_0)", condition);
        Assert.EndsWith(") >= @GroupCheck_1", condition);
        // Worked thresholds: group 0, with CombineOperators OR and two filters, gets "2". Group 1,
        // with no CombineOperators, gets "1".
        Assert.Equal(("2", "1"), (parameters["@GroupCheck_0"], parameters["@GroupCheck_1"]));
        Assert.Equal(new DateTime(2024, 1, 31), parameters["@FieldValue_0_0_0"]);
        Assert.Equal(5, parameters["@FieldValue_0_1_0"]);
        Assert.Equal(("Tags", "%x%"), (parameters["@FieldName_1_1_0"], parameters["@FieldValue_1_1_0"]));
        // TEXT INCLUDE becomes LIKE, and the value is wrapped in % inside the parameter.
        Assert.Equal("%abc%", parameters["@FieldValue_1_0_0"]);
    }

    [Fact]
    public void BuildMetadataQuery_ReadsTheMetadataJsonProperty_AndNothingForATypeWithoutOne()
    {
        Assert.Contains("OPENJSON([MetadataJson])", TwoGroups().BuildMetadataQuery<JsonDocument>(new Dictionary<string, object>()));

        var parameters = new Dictionary<string, object>();
        // A type with neither column yields an empty string and adds no parameters.
        Assert.Equal("", TwoGroups().BuildMetadataQuery<FilterTests>(parameters));
        Assert.Empty(parameters);
    }

    [Fact]
    public void BuildMetadataV2Query_CountsTheOwnersMetadataRows_OnTheTypedColumns()
    {
        var query = new Query();
        // One group with three filters. Published joins a DATE and a NUMBER compare with AND,
        // Owner has one GUID compare and a null link, and Tags joins three compares with OR.
        query.MetaDataQueries.Add(new MetadataFilterQuery
        {
            CombineOperators = "OR",
            LinkCombineOperators = "AND",
            Filters =
            {
                Filter("Published", "AND", ("DATE", "GE", "2024-01-31"), ("NUMBER", "NEQ", "5.5")),
                Filter("Owner", null, ("GUID", "EQ", "0f8fad5b-d9cb-469f-a165-70867728950e")),
                Filter("Tags", "OR", ("LIST", "INCLUDE", "x"), ("TEXT", "LT", "b"), ("TEXT", "INCLUDE", "c")),
            }
        });
        query.MetaDataQueries.Add(new MetadataFilterQuery { LinkCombineOperators = "OR", Filters = { Filter("Title", "AND", ("TEXT", "EQ", "a")) } });
        var parameters = new Dictionary<string, object>();

        var condition = query.BuildMetadataV2Query<Document>(parameters);

        // The condition begins with a space. PrefixTable is the alias the caller's outer query
        // must give its table, because its key is converted to nvarchar(50) to match OriginalId.
        Assert.StartsWith(" ((SELECT COUNT(1) FROM [MetadataEntity] WHERE [ApplicationId] = @ApplicationId AND [OriginalId] = TRY_CONVERT(nvarchar(50),PrefixTable.[DocumentId]) AND [OriginalType] = @OriginalType AND (", condition);
        // Typed columns are used: DATE reads [DateTimeValue] and NUMBER reads [DoubleValue]. The
        // double spaces are part of the generated text.
        Assert.Contains("[DateTimeValue]  >= @FieldValues_0_0_0) AND  ([MetaFieldName] = @MetaFieldName_0_0_1 AND [DoubleValue]  <> @FieldValues_0_0_1)", condition);
        Assert.Contains("OR ( ([MetaFieldName] = @MetaFieldName_0_1_0 AND [GuidValue]  = @FieldValues_0_1_0) ) OR", condition);
        Assert.Contains("[FieldValues] LIKE N'%' + @FieldValues_0_2_0 + '%') OR  ([MetaFieldName] = @MetaFieldName_0_2_1 AND [FieldValues]  < @FieldValues_0_2_1)", condition);
        Assert.Contains("[FieldValues] LIKE N'%' + @FieldValues_0_2_2 + '%')", condition);
        Assert.Contains(")) >= @GroupCheck_0) OR ((SELECT COUNT(1) FROM [MetadataEntity]", condition);
        Assert.EndsWith("([MetaFieldName] = @MetaFieldName_1_0_0 AND [FieldValues]  = @FieldValues_1_0_0) ) )) >= @GroupCheck_1) ", condition);
        // Balanced parentheses serve as a quick check that every group and filter clause is
        // closed.
        Assert.Equal(condition.Count(x => x == '('), condition.Count(x => x == ')'));
        // "3" is group 0's threshold with its three filters.
        Assert.Equal(("Document", "3"), (parameters["@OriginalType"], parameters["@GroupCheck_0"]));
        Assert.Equal("1", parameters["@GroupCheck_1"]);
        Assert.Equal(new DateTime(2024, 1, 31), parameters["@FieldValues_0_0_0"]);
        // "5.5" is parsed as a double here, where the JSON builder produced an int.
        Assert.Equal(5.5, parameters["@FieldValues_0_0_1"]);
        Assert.Equal(Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), parameters["@FieldValues_0_1_0"]);
        Assert.Equal(("Tags", "x"), (parameters["@MetaFieldName_0_2_0"], parameters["@FieldValues_0_2_0"]));

        Assert.Throws<MissingPrimaryKeyException>(() => query.BuildMetadataV2Query<JsonDocument>(new Dictionary<string, object>()));
    }

    [Fact]
    public void EsBuildMetadataQuery_NestsMustAndShould_OnTheMetadataFields()
    {
        var query = new Query();
        query.MetaDataQueries.Add(new MetadataFilterQuery
        {
            CombineOperators = "AND",
            LinkCombineOperators = "AND",
            Filters =
            {
                Filter("Title", "AND", ("TEXT", "EQ", "abc")),
                Filter("Count", "AND", ("NUMBER", "LT", "10"), ("NUMBER", "GE", "2"), ("NUMBER", "LE", "9"), ("NUMBER", "GT", "1")),
            }
        });
        query.MetaDataQueries.Add(new MetadataFilterQuery
        {
            LinkCombineOperators = "OR",
            Filters = { Filter("Body", "OR", ("TEXT", "INCLUDE", "word")), Filter("Tags", "AND", ("LIST", "EQ", "null")) }
        });
        // InMemoryConnection sends nothing; the client is used only for its serializer.
        var client = new ElasticClient(new ConnectionSettings(new InMemoryConnection()));

        var json = client.RequestResponseSerializer.SerializeToString(query.BuildMetadataQuery());

        // Group 0 (AND) maps to must and group 1 (no operator) to should. Filter links AND and OR
        // map to must and should. TEXT EQ becomes a term on .keyword, and NUMBER LT/GE/LE/GT
        // become range lt/gte/lte/gt with string values. INCLUDE becomes a 70% match on *word*,
        // and LIST EQ "null" becomes must_not exists.
        Assert.Equal(
            "{\"bool\":{\"must\":[" +
                "{\"bool\":{\"must\":[" +
                    "{\"bool\":{\"must\":[{\"term\":{\"metadata.Title.keyword\":{\"value\":\"abc\"}}}]}}," +
                    "{\"bool\":{\"must\":[{\"range\":{\"metadata.Count\":{\"lt\":\"10\"}}},{\"range\":{\"metadata.Count\":{\"gte\":\"2\"}}}," +
                        "{\"range\":{\"metadata.Count\":{\"lte\":\"9\"}}},{\"range\":{\"metadata.Count\":{\"gt\":\"1\"}}}]}}]}}," +
                "{\"bool\":{\"should\":[" +
                    "{\"bool\":{\"should\":[{\"match\":{\"metadata.Body\":{\"minimum_should_match\":\"70%\",\"query\":\"*word*\"}}}]}}," +
                    "{\"bool\":{\"must\":[{\"bool\":{\"must_not\":[{\"exists\":{\"field\":\"metadata.Tags\"}}]}}]}}]}}]}}",
            json);
        // A query with no groups builds null instead of an empty bool.
        Assert.Null(new Query().BuildMetadataQuery());
    }
}
