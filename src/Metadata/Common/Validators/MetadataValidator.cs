/*
 * Rejects a set of meta fields when any field name appears more than once, and throws an
 * ArgumentException carrying the given message plus the repeated names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.Metadata.Common.Validators
{
    public class MetadataValidator : IMetadataValidator
    {
        public int Order { get; set; }

        public void Validate(IEnumerable<MetaField> metaFields, string message)
        {
            var propertiesWithSameName = metaFields.GroupBy(x => x.FieldName).Where(x => x.Count() > 1);

            if (propertiesWithSameName.Count() > 0)
            {
                // For names A, B, A, B, C the message gains "A,B", joined straight onto it with no
                // separator.
                message += string.Join(",", propertiesWithSameName.Select(x => x.Key));
                throw new ArgumentException(message);
            }
        }
    }
}
