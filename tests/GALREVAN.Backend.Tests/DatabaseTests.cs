using Dapper;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Metadata.Common;
using GALREVAN.Metadata.Entities;
using SqlServerStandIn;
using static GALREVAN.Backend.Tests.MetadataBuilderTests;

namespace GALREVAN.Backend.Tests;

/// <summary>
/// The Dapper extensions against the SQL Server stand-in with the shipped schema loaded.
/// </summary>
public class DatabaseTests
{
    /// <summary>
    /// A second application id, random per run, for rows that operations scoped to App must leave
    /// alone.
    /// </summary>
    private static readonly Guid OtherApp = Guid.NewGuid();
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own connection and rows do
    /// not carry over between tests.
    /// </summary>
    private readonly SqlServerStandInConnection connection = new SqlServerStandInConnection();

    public DatabaseTests()
    {
        // Reads Framework/DB/Schema.sql from the build output directory, so the test project must
        // copy the script there or every test fails in this constructor.
        connection.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Framework", "DB", "Schema.sql")));
    }

    /// <summary>
    /// Reads every row with no filter, so the counts include rows of OtherApp and of other owners.
    /// The table name is put into the SQL as it stands, so only literal names are passed.
    /// </summary>
    private List<T> All<T>(string table) => connection.Query<T>($"SELECT * FROM [{table}]").ToList();

    [Fact]
    public async Task MetadataCreateOrUpdate_InsertsNewRows_AndUpdatesTheRowOfTheSameIdAndApplication()
    {
        // Fields()[2] is the "Count" field with value "42", which is why DoubleValue comes back as
        // 42.
        var row = new MetadataEntity(App, "doc-1", "Document", Fields()[2], false);

        // The call also sets row.Id, which the next assert checks, and returns the stored row.
        var inserted = await connection.CreateOrUpdateAsync(App, "MetadataEntity", row);

        Assert.NotEqual(Guid.Empty, row.Id);
        Assert.Equal((row.Id, "42", 42d, "Count"), (inserted!.Id, inserted.FieldValues, inserted.DoubleValue, inserted.MetaFieldName));

        row.FieldValues = "43";
        // The bracketed table name shows that both spellings reach the same table. The first row
        // matches on Id and App and is updated to "43", and the Group row is inserted.
        var stored = await connection.CreateOrUpdateAsync(App, "[MetadataEntity]", new[] { row, new MetadataEntity(App, "doc-1", "Document", Fields()[0], false) });
        // The same Id under OtherApp adds a third row instead of updating App's row, as the table
        // read below shows.
        await connection.CreateOrUpdateAsync(OtherApp, "MetadataEntity", row);

        Assert.Equal(new[] { "43", "G" }, stored.Select(x => x.FieldValues));
        Assert.Equal(new[] { "43", "G", "43" }, All<MetadataEntity>("MetadataEntity").Select(x => x.FieldValues));
    }

    [Fact]
    public async Task DeleteMetadata_RemovesOnlyTheRowsOfThatApplicationFlagTypeAndIds()
    {
        var fields = Fields();
        // Eight rows in total: three for doc-1, and one each for doc-2, doc-3, doc-1 with the flag
        // set, doc-1 as a Folder, and OtherApp's doc-1.
        await connection.CreateOrUpdateAsync(App, "MetadataEntity", fields.ConvertToMetadataEntities(App, "doc-1", "Document"));
        await connection.CreateOrUpdateAsync(App, "MetadataEntity", fields.ConvertToMetadataEntities(App, "doc-2", "Document").Take(1));
        await connection.CreateOrUpdateAsync(App, "MetadataEntity", fields.ConvertToMetadataEntities(App, "doc-3", "Document").Take(1));
        await connection.CreateOrUpdateAsync(App, "MetadataEntity", fields.ConvertToMetadataEntities(App, "doc-1", "Document", true).Take(1));
        await connection.CreateOrUpdateAsync(App, "MetadataEntity", fields.ConvertToMetadataEntities(App, "doc-1", "Folder").Take(1));
        await connection.CreateOrUpdateAsync(OtherApp, "MetadataEntity", fields.ConvertToMetadataEntities(OtherApp, "doc-1", "Document").Take(1));

        // Only App rows with the flag false, type Document and id doc-1 or doc-2 match, which is 3
        // + 1 = 4 rows.
        var deleted = await connection.DeleteMetadataAsync(App, "MetadataEntity", false, "Document", new[] { "doc-1", "doc-2" });

        // Sorted because the test does not fix the order in which the rows are returned.
        Assert.Equal(new[] { "doc-1", "doc-1", "doc-1", "doc-2" }, deleted.Select(x => x.OriginalId).Order());
        // 8 − 4 leaves doc-3, the flagged doc-1, the Folder doc-1 and OtherApp's doc-1.
        Assert.Equal(4, All<MetadataEntity>("MetadataEntity").Count);
        // An unknown table with no ids returns an empty result instead of throwing.
        Assert.Empty(await connection.DeleteMetadataAsync(App, "NoSuchTable", false, "Document", new string[0]));
    }

    [Fact]
    public async Task MetadataSave_ReplacesTheOwnersRows_AndReadsBackAsTheSavedFields()
    {
        var fields = Fields();
        await connection.SaveAsync(App, "MetadataEntity", false, "Document", fields.ConvertToMetadataEntities(App, "doc-1", "Document"));
        // Drops Count and changes Group, so the second save must remove the Count row and store
        // the new Group value.
        fields.RemoveAt(2);
        fields[0].FieldValues = "H";

        // The save returns only the rows it was given, which is two here.
        var saved = await connection.SaveAsync(App, "MetadataEntity", false, "Document", fields.ConvertToMetadataEntities(App, "doc-1", "Document"));

        // Uses the builder's column list so that the rows map back onto MetadataEntity.
        var rows = connection.Query<MetadataEntity>($"SELECT {MetadataBuilder.BuildColumnsSelectMetadataEntity()} FROM [MetadataEntity] WHERE [OriginalId] = @OriginalId", new { OriginalId = "doc-1" });
        var back = rows.ConvertToMetaFields("doc-1", "Document", false).ToList();
        Assert.Equal(2, saved.Count());
        // SortOrder comes back as each field's own 5 and 12, not as the composite key stored on
        // the row.
        Assert.Equal(new[] { "Group=H:5", "Member=M:12" }, back.Select(x => $"{x.FieldName}={x.FieldValues}:{x.SortOrder}"));
        // The field Id and the child's ParentId survive the database round trip.
        Assert.Equal((fields[0].Id, fields[1].ParentId), (back[0].Id, back[1].ParentId));
    }

    [Fact]
    public async Task AclCreateOrUpdate_InsertsNewRows_AndUpdatesTheRowOfTheSameIdAndApplication()
    {
        var row = new ACLItemEntity(App, "doc-1", "Document", Acl("1", "Read"));

        var inserted = await connection.CreateOrUpdateAsync(App, "ACLItemEntity", row);

        Assert.NotEqual(Guid.Empty, row.Id);
        Assert.Equal((row.Id, "Read", "doc-1"), (inserted!.Id, inserted.AccessType, inserted.OriginalId));

        row.AccessType = "Write";
        // The first row matches on Id and App, so it becomes Write. Object "2" is inserted as a
        // new row.
        var stored = await connection.CreateOrUpdateAsync(App, "ACLItemEntity", new[] { row, new ACLItemEntity(App, "doc-1", "Document", Acl("2", "Read")) });
        // As with metadata, the same Id under OtherApp becomes a separate row.
        await connection.CreateOrUpdateAsync(OtherApp, "ACLItemEntity", row);

        Assert.Equal(new[] { "1Write", "2Read" }, stored.Select(x => x.ObjectId + x.AccessType));
        Assert.Equal(new[] { "1Write", "2Read", "1Write" }, All<ACLItemEntity>("ACLItemEntity").Select(x => x.ObjectId + x.AccessType));
    }

    [Fact]
    public async Task DeleteAclItem_RemovesOnlyTheRowsOfThatApplicationTypeAndIds()
    {
        var items = new List<ACLItem> { Acl("1", "Read"), Acl("2", "Read") };
        // Two items for each of four owners gives 8 rows.
        await connection.CreateOrUpdateAsync(App, "ACLItemEntity", items.ConvertToAclItemEntities(App, "doc-1", "Document"));
        await connection.CreateOrUpdateAsync(App, "ACLItemEntity", items.ConvertToAclItemEntities(App, "doc-2", "Document"));
        await connection.CreateOrUpdateAsync(App, "ACLItemEntity", items.ConvertToAclItemEntities(App, "doc-1", "Folder"));
        await connection.CreateOrUpdateAsync(OtherApp, "ACLItemEntity", items.ConvertToAclItemEntities(OtherApp, "doc-1", "Document"));

        // Only App's doc-1 Document rows match: 2 are deleted and 6 remain.
        var deleted = await connection.DeleteAclItemAsync(App, "ACLItemEntity", "Document", new[] { "doc-1" });

        Assert.Equal(new[] { "1", "2" }, deleted.Select(x => x.ObjectId));
        Assert.Equal(6, All<ACLItemEntity>("ACLItemEntity").Count);
        Assert.Empty(await connection.DeleteAclItemAsync(App, "NoSuchTable", "Document", new string[0]));
    }

    [Fact]
    public async Task AclSave_ReplacesTheOwnersRows_AndReadsBackAsTheOwnersAclObject()
    {
        await connection.SaveAsync(App, "ACLItemEntity", "Document", new List<ACLItem> { Acl("1", "Read"), Acl("2", "Read") }.ConvertToAclItemEntities(App, "doc-1", "Document"));

        // Saving one entity for doc-1 replaces both earlier rows, and the call returns that
        // entity.
        var saved = await connection.SaveAsync(App, "ACLItemEntity", "Document", new ACLItemEntity(App, "doc-1", "Document", Acl("3", "Write")));

        // Reads every row. ConvertToAclObject then keeps only the given owner's rows.
        var rows = connection.Query<ACLItemEntity>($"SELECT {MetadataBuilder.BuildColumnsSelectAclItemEntity()} FROM [ACLItemEntity]");
        var acl = rows.ConvertToAclObject(new Owner("doc-1", "Document"));
        Assert.Equal("3", saved!.ObjectId);
        // Only object "3" is left for doc-1, so the save removed items 1 and 2.
        var item = Assert.Single(acl.ACLItems);
        Assert.Equal("3 U3 User 3 User Write", $"{item.ObjectId} {item.ObjectCode} {item.ObjectName} {item.ObjectType} {item.AccessType}");
    }
}
