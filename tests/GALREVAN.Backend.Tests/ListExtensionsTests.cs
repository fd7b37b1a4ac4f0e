/*
 * Checks the list helpers on MetaField, MetaKeyValue and MetadataValue lists. Lookups ignore case
 * and return "" when no entry matches. Setters update a matching entry in place or append a new
 * one, and store null values as "". The obsolete accessor on IMetadataContentObjs is also checked:
 * it matches names exactly and returns null on a miss.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Common;
using GALREVAN.Metadata.Entities.Extensions;

namespace GALREVAN.Backend.Tests;

public class ListExtensionsTests
{
    [Fact]
    public void MetaFieldList_GetsByNameIgnoringCase_AndSetsOrAdds()
    {
        var fields = new List<MetaField> { new MetaField { FieldName = "Code", FieldValues = "A1", FieldValueTexts = "First" } };

        Assert.Equal("A1", fields.GetMetaFieldValue("code"));
        Assert.Equal("First", fields.GetMetaFieldValueText("CODE"));
        // A missing name gives "" instead of null.
        Assert.Equal("", fields.GetMetaFieldValue("Missing"));
        Assert.Equal("", fields.GetMetaFieldValueText("Missing"));

        fields.SetMetaFieldValue("Code", "A2", "Second", 4);
        fields.SetMetaFieldValue("Title", "Report");

        Assert.Equal(2, fields.Count);
        Assert.Equal(("A2", "Second", 4), (fields[0].FieldValues, fields[0].FieldValueTexts, fields[0].SortOrder));
        Assert.True(fields[1].AllowToModify && fields[1].AllowToView && fields[1].AllowSearch && fields[1].AllowNulls);
        Assert.Equal("Report", fields.GetMetaFieldValue("title"));
    }

    [Fact]
    public void SetMetaKeyValue_UpdatesByCode_AndAddsNewCodes()
    {
        var values = new List<MetaKeyValue>();

        values.SetMetaKeyValue("red", "R", "Red", 1);
        // The existing "red" is updated: the null value is stored as "" and the order becomes 2.
        values.SetMetaKeyValue("red", "R", null!, 2);
        // An empty code adds nothing, so only red and blue remain.
        values.SetMetaKeyValue("", "X", "Ignored", 3);
        values.SetMetaKeyValue("blue", "B", "Blue", 3);

        Assert.Equal(new[] { "red", "blue" }, values.Select(x => x.Code));
        Assert.Equal(("", 2), (values[0].Value, values[0].Order));
    }

    [Fact]
    public void MetadataValueList_GetsByNameIgnoringCase_AndSetsOrAdds()
    {
        var values = new List<MetadataValue> { new MetadataValue { FieldName = "Code", FieldValues = "A1", FieldValueTexts = "First" } };

        Assert.Equal("A1", values.GetMetadataValue("CODE"));
        Assert.Equal("First", values.GetMetadataValueTexts("code"));
        Assert.Equal("", values.GetMetadataValue("Missing"));

        // As with MetaKeyValue, the null value is stored as "".
        values.SetMetaFieldValue("Code", null!, "Second");
        values.SetMetaFieldValue("Title", "Report");

        Assert.Equal(("", "Second"), (values[0].FieldValues, values[0].FieldValueTexts));
        Assert.Equal("Report", values.GetMetadataValue("title"));
        Assert.Equal("", values.GetMetadataValueTexts("title"));

        // "CODE" finds the existing "Code" entry, so the count stays 2.
        values.SetMetaFieldValue("CODE", "A3");
        Assert.Equal(2, values.Count);
        Assert.Equal("A3", values.GetMetadataValue("code"));
    }

    private class Owner : IMetadataContentObjs
    {
        public List<MetadataValue> MetadataContentObjs { get; } = new List<MetadataValue>();
    }

#pragma warning disable CS0618 // the obsolete extension is still offered to callers
    [Fact]
    public void GetMetadataValue_OfContentObjs_MatchesNameExactly()
    {
        var owner = new Owner();
        owner.MetadataContentObjs.SetMetaFieldValue("Code", "A1");

        Assert.Equal("A1", owner.GetMetadataValue("Code"));
        // An exact-case miss gives null, unlike the list lookups, which ignore case and return "".
        Assert.Null(owner.GetMetadataValue("code"));
    }
#pragma warning restore CS0618
}
