/*
 * Reads the FieldValues of the first metadata content entry whose FieldName equals the given name,
 * or null when none matches; the class is marked obsolete.
 */
using System;
using System.Linq;

namespace GALREVAN.Metadata.Entities.Extensions
{
    using Metadata = GALREVAN.Framework.Entities.Metadata;

    [Obsolete("IMetadataContentObjsExtensions was moved to GALREVAN.Framework.Entities.")]
    public static class IMetadataContentObjsExtensions
    {
        public static string? GetMetadataValue(this Metadata.IMetadataContentObjs metadataContentObjs, string fieldName)
        {
            return metadataContentObjs.MetadataContentObjs.FirstOrDefault(x => x.FieldName == fieldName)?.FieldValues;
        }
    }
}
