// The library used end to end, as a back end uses it, on the SQL Server stand-in from stubs/.
using System.ComponentModel.DataAnnotations;
using Dapper;
using Elasticsearch.Net;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Common;
using GALREVAN.Metadata.Common.Extensions;
using GALREVAN.Metadata.Entities;
using GALREVAN.Metadata.Models.Query;
using Nest;
using SqlServerStandIn;

// Every row saved below is tied to this id, and both reads filter on it, so they return the rows
// saved under it.
var applicationId = Guid.Parse("6b1d0c3e-5f7a-4e2b-9d84-1a2b3c4d5e6f");
// Not opened here: Dapper opens a closed connection for a call and closes it after, and this
// in-memory connection keeps its tables across Open and Close, so the tables created next outlive
// that call.
var connection = new SqlServerStandInConnection();
// The schema has to exist before any save or query, because a statement on a table that was never
// created throws "Invalid object name".
connection.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Framework", "DB", "Schema.sql")));

// One invoice's fields: a category that may not be modified, with a child field, then a number,
// a date and a list value.
var categoryId = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
// Contract sits under Category through ParentId; Category leaves AllowToModify at its default of
// false, and the other fields set it.
var fields = new List<MetaField>
{
    new MetaField { Id = categoryId, FieldName = "Category", FieldValues = "Services", SortOrder = 1 },
    new MetaField { Id = Guid.NewGuid(), ParentId = categoryId, FieldName = "Contract", FieldValues = "C-17", SortOrder = 2, AllowToModify = true },
    new MetaField { Id = Guid.NewGuid(), FieldName = "Amount", FieldValues = "1250", SortOrder = 3, AllowToModify = true },
    new MetaField { Id = Guid.NewGuid(), FieldName = "DueDate", FieldValues = "2026-12-31", SortOrder = 4, AllowToModify = true },
    new MetaField { Id = Guid.NewGuid(), FieldName = "Tags", FieldValues = "urgent;export", SortOrder = 5, AllowToModify = true },
};
var aclItems = new List<ACLItem>
{
    new ACLItem { ObjectId = "u-1", ObjectCode = "alice", ObjectName = "Alice", ObjectType = "User", AccessType = "Write" },
    new ACLItem { ObjectId = "g-7", ObjectCode = "accounting", ObjectName = "Accounting", ObjectType = "Group", AccessType = "Read" },
};

// The owner id and type passed here match what Invoice reports as OriginalId and OriginalType for
// INV-1, the object handed to the ACL read below.
await connection.SaveAsync(applicationId, "MetadataEntity", false, nameof(Invoice), fields.ConvertToMetadataEntities(applicationId, "INV-1", nameof(Invoice)));
await connection.SaveAsync(applicationId, "ACLItemEntity", nameof(Invoice), aclItems.ConvertToAclItemEntities(applicationId, "INV-1", nameof(Invoice)));

// Dapper binds the anonymous object's applicationId property to @applicationId; the connection's
// parameter lookup ignores case and the leading @.
var rows = await connection.QueryAsync<MetadataEntity>($"SELECT {MetadataBuilder.BuildColumnsSelectMetadataEntity()} FROM [MetadataEntity] WHERE [ApplicationId] = @applicationId", new { applicationId });
Console.WriteLine("Fields of INV-1, read back:");
foreach (var field in rows.ConvertToMetaFields("INV-1", nameof(Invoice), false))
{
    Console.WriteLine($"  {field.FieldName} = {field.FieldValues} (sort {field.SortOrder})");
}

var aclRows = await connection.QueryAsync<ACLItemEntity>($"SELECT {MetadataBuilder.BuildColumnsSelectAclItemEntity()} FROM [ACLItemEntity] WHERE [ApplicationId] = @applicationId", new { applicationId });
var acl = aclRows.ConvertToAclObject(new Invoice { InvoiceId = "INV-1" });
Console.WriteLine($"ACL of {acl.ObjectId}, read back:");
foreach (var item in acl.ACLItems)
{
    Console.WriteLine($"  {item.ObjectType} {item.ObjectName} ({item.ObjectCode}): {item.AccessType}");
}

// Invoices whose Amount is at least 1000.
var filter = new List<MetadataFilterQuery>
{
    new MetadataFilterQuery
    {
        // One group with one filter: Amount compared as a number, greater than or equal to 1000,
        // which the saved 1250 meets; the condition is only printed, never run.
        LinkCombineOperators = "AND",
        Filters =
        {
            new MetadataFilterObject
            {
                FieldName = "Amount",
                LinkCombineOperators = "AND",
                Compare = { new MetadataCompareObject { DataType = "NUMBER", FieldOperator = "GE", FieldValues = "1000" } }
            }
        }
    }
};
// Passed to the builder below, and the loop after it prints whatever entries that call added.
var parameters = new Dictionary<string, object>();
Console.WriteLine("SQL Server condition:");
Console.WriteLine($"  {filter.BuildMetadataV2Query<Invoice>(parameters).Trim()}");
foreach (var parameter in parameters)
{
    Console.WriteLine($"  {parameter.Key} = {parameter.Value}");
}
// InMemoryConnection sends no request; the client exists only so its serializer can print the
// query as JSON.
var client = new ElasticClient(new ConnectionSettings(new InMemoryConnection()));
Console.WriteLine("Elasticsearch query:");
Console.WriteLine($"  {client.RequestResponseSerializer.SerializeToString(filter.BuildMetadataQuery(70))}");

/// <summary>
/// The owner type of this example; its [Key] property also supplies OriginalId.
/// </summary>
class Invoice : IOriginal
{
    [Key]
    public string InvoiceId { get; set; } = string.Empty;
    public string OriginalId => InvoiceId;
    public string OriginalType => nameof(Invoice);
}
