/*
 * Checks duplicate handling on MetaField names, where differing case counts as a different name.
 * DistrictMetaFields keeps the last value of each name at that name's first position.
 * DuplicateValidate throws with the given message, and MetadataValidator adds the duplicated names
 * after its message.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Common.Validators;

namespace GALREVAN.Backend.Tests;

public class ValidatorTests
{
    private static List<MetaField> Fields(params (string Name, string Value)[] fields)
    {
        return fields.Select(x => new MetaField { FieldName = x.Name, FieldValues = x.Value }).ToList();
    }

    [Fact]
    public void DistrictMetaFields_KeepsTheLastOfEachName_InFirstAppearanceOrder()
    {
        // "A" keeps value 3 at position one, and "a" counts as its own name.
        var distinct = Fields(("A", "1"), ("B", "2"), ("A", "3"), ("a", "4")).DistrictMetaFields();

        Assert.Equal(new[] { "A3", "B2", "a4" }, distinct.Select(x => x.FieldName + x.FieldValues));
    }

    [Fact]
    public void DuplicateValidate_ThrowsOnlyForARepeatedName()
    {
        Fields(("A", "1"), ("a", "2")).DuplicateValidate("Duplicated");

        var error = Assert.Throws<ArgumentException>(() => Fields(("A", "1"), ("A", "2")).DuplicateValidate("Duplicated"));
        Assert.Equal("Duplicated", error.Message);
    }

    [Fact]
    public void MetadataValidator_NamesTheDuplicatedFieldsAfterTheMessage()
    {
        IMetadataValidator validator = new MetadataValidator();
        validator.Validate(Fields(("A", "1"), ("B", "2")), "Dup: ");

        var error = Assert.Throws<ArgumentException>(() => validator.Validate(Fields(("A", "1"), ("B", "2"), ("A", "3"), ("C", "4"), ("B", "5")), "Dup: "));
        // Each duplicated name is listed once, in the order it first appears, joined by commas.
        Assert.Equal("Dup: A,B", error.Message);
    }
}
