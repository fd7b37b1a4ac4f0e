/*
 * Declares a check over a set of meta fields, with a settable Order and a message to report.
 */
using System.Collections.Generic;
using GALREVAN.Framework.Entities.Metadata;
namespace GALREVAN.Metadata.Common.Validators
{
    public interface IMetadataValidator
    {
        int Order { get; set; }

        void Validate(IEnumerable<MetaField> metaFields, string message);
    }
}
