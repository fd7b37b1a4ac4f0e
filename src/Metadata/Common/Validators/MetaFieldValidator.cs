using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALREVAN.Metadata.Common.Validators
{
    /// <summary>
    /// Duplicate handling for field lists, grouped by exact, case-sensitive field name.
    /// </summary>
    public static class MetaFieldValidator
    {
        /// <summary>
        /// 1 chuỗi kí tự mã số chỉ có giá trị 1 lần. Khi có nhiều mã số cùng tên thì lấy mã số cuối cùng
        /// </summary>
        /// <param name="metaFields"></param>
        /// <returns></returns>
        public static List<MetaField> DistrictMetaFields(this IEnumerable<MetaField> metaFields)
        {
            // Keeps one field per name, the last one in input order; groups come out in order of
            // each name's first appearance.
            return metaFields
                .GroupBy(meta => meta.FieldName)
                .Select(group => group.Last())
                .ToList();
        }

        /// <summary>
        /// Validate không tồn tại 2 field name trùng nhau
        /// </summary>
        /// <param name="metaFields"></param>
        public static void DuplicateValidate(this IEnumerable<MetaField> metaFields, string message)
        {
            //Validate ko có 2 mã số giống nhau
            if (metaFields.GroupBy(x => x.FieldName).Where(x => x.Count() > 1).Any())
            {
                // Thrown when any name occurs more than once; names differing only in case do not
                // count as duplicates.
                throw new ArgumentException(message);
            }
        }
    }
}
