/*
 * Converts MetaField lists to MetadataEntity rows and back, and ACLItem lists to ACLItemEntity
 * rows and back into one owner's ACL object. It also holds the fixtures App, Fields, Acl and Owner
 * that DatabaseTests imports. Converting the same input twice gives the same row Ids, and the
 * database tests depend on that to update rows by Id.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Common;
using GALREVAN.Metadata.Entities;

namespace GALREVAN.Backend.Tests;

public class MetadataBuilderTests
{
    /// <summary>
    /// A fixed id, so every test class that uses it writes under the same application.
    /// </summary>
    internal static readonly Guid App = Guid.Parse("2f1c7a52-8d3e-4b8a-9c61-0d2f4e6a8b10");

    /// <summary>
    /// Builds a new list with fresh random ids on each call, so tests can change it freely. Member
    /// is Group's child through ParentId, and Count carries a selection value and a related field
    /// name.
    /// </summary>
    internal static List<MetaField> Fields()
    {
        var groupId = Guid.NewGuid();
        return new List<MetaField>
        {
            new MetaField { Id = groupId, FieldName = "Group", FieldValues = "G", SortOrder = 5 },
            new MetaField { Id = Guid.NewGuid(), ParentId = groupId, FieldName = "Member", FieldValues = "M", SortOrder = 12, AllowToModify = true },
            new MetaField
            {
                Id = Guid.NewGuid(), FieldName = "Count", FieldValues = "42", SortOrder = 7, AllowToModify = true,
                FieldSelectionValues = new List<MetaKeyValue> { new MetaKeyValue { Code = "c", Key = "k", Value = "v", Order = 1 } },
                RelatedFieldNames = new List<string> { "Group" }
            },
        };
    }

    /// <summary>
    /// Code and name come from the id: Acl("3", "Write") prints as "3 U3 User 3 User Write".
    /// </summary>
    internal static ACLItem Acl(string objectId, string accessType)
    {
        return new ACLItem { ObjectId = objectId, ObjectCode = "U" + objectId, ObjectName = "User " + objectId, ObjectType = "User", AccessType = accessType };
    }

    /// <summary>
    /// Names the owner whose rows ConvertToAclObject keeps.
    /// </summary>
    internal record Owner(string OriginalId, string OriginalType) : IOriginal;

    [Fact]
    public void MetaFields_BecomeSortedRows_AndComeBackAsFields()
    {
        var fields = Fields();

        // Sort keys pad each level to three digits: Group 5 gives 005000000, and its child Member
        // 12 gives 005012000.
        var rows = fields.ConvertToMetadataEntities(App, "doc-1", "Document").ToList();

        // The child of the unmodifiable Group follows it with Group's key in front; the child's
        // later appearance in the input is the same name and value, so it is not added again.
        Assert.Equal(new[] { "Group:005000000", "Member:005012000", "Count:007000000" }, rows.Select(x => $"{x.MetaFieldName}:{x.SortOrder}"));
        // Converting the same fields again gives the same Ids.
        Assert.Equal(rows.Select(x => x.Id), fields.ConvertToMetadataEntities(App, "doc-1", "Document").Select(x => x.Id));
        Assert.Equal(3, rows.Select(x => x.Id).Distinct().Count());
        Assert.Equal(42d, rows[2].DoubleValue);
        // Listed before its parent, the child is still stored once, under the parent's key.
        var childFirst = new List<MetaField> { fields[1], fields[0], fields[2] }.ConvertToMetadataEntities(App, "doc-1", "Document").ToList();
        // Sorted before comparing, because only the set of Ids and keys is asserted, not their
        // order.
        Assert.Equal(rows.Select(x => $"{x.Id}:{x.SortOrder}").Order(), childFirst.Select(x => $"{x.Id}:{x.SortOrder}").Order());

        // Adds a doc-2 row and a set of rows with the flag true. Converting back for doc-1,
        // Document and false must skip all of them.
        var stored = rows
            .Append(new MetadataEntity(App, "doc-2", "Document", fields[1], false))
            .Concat(fields.ConvertToMetadataEntities(App, "doc-1", "Document", true));
        var back = stored.ConvertToMetaFields("doc-1", "Document", false).ToList();

        Assert.Equal(new[] { "Group", "Member", "Count" }, back.Select(x => x.FieldName));
        Assert.Equal(fields[0].Id, back[0].Id);
        Assert.Equal(fields[1].ParentId, back[1].ParentId);
        // The child's own sort order 12 is recovered from the composite key.
        Assert.Equal((12, "M", true), (back[1].SortOrder, back[1].FieldValues, back[1].AllowToModify));
        Assert.Equal("Group", Assert.Single(back[2].RelatedFieldNames!));
        var selection = Assert.Single(back[2].FieldSelectionValues!);
        Assert.Equal(("c", "k", "v", 1), (selection.Code, selection.Key, selection.Value, selection.Order));
        // Group had no selection values, so it comes back with null instead of an empty list.
        Assert.Null(back[0].FieldSelectionValues);
        // Empty input gives null instead of an empty sequence.
        Assert.Null(new List<MetaField>().ConvertToMetadataEntities(App, "doc-1", "Document"));
    }

    [Fact]
    public void AclItems_BecomeRows_AndComeBackAsTheOwnersAclObject()
    {
        var items = new List<ACLItem> { Acl("1", "Read"), Acl("1", "Write") };

        var rows = items.ConvertToAclItemEntities(App, "doc-1", "Document").ToList();

        // Two items for the same object that differ only in access type still get different Ids.
        Assert.NotEqual(rows[0].Id, rows[1].Id);
        Assert.Equal(rows.Select(x => x.Id), items.ConvertToAclItemEntities(App, "doc-1", "Document").Select(x => x.Id));

        // The rows for doc-2 and for the Folder type are dropped because they belong to other
        // owners.
        var acl = rows
            .Append(new ACLItemEntity(App, "doc-2", "Document", Acl("2", "Read")))
            .Append(new ACLItemEntity(App, "doc-1", "Folder", Acl("3", "Read")))
            .ConvertToAclObject(new Owner("doc-1", "Document"));

        Assert.Equal("doc-1", acl.ObjectId);
        Assert.Equal(new[] { "1 U1 User 1 User Read", "1 U1 User 1 User Write" },
            acl.ACLItems.Select(x => $"{x.ObjectId} {x.ObjectCode} {x.ObjectName} {x.ObjectType} {x.AccessType}"));
    }
}
