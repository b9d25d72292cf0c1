/*
 * Reflection helpers that read ImportCompoundAttribute from row model types and fill a collection
 * of rows from the import definition registered for their section type.
 */
using Acquire.Library.Integration;
using Acquire.Reflex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Acquire.Reflex
{
    public static class ReflexExtensions
    {
        /// <summary>
        /// Throws if the type carries no ImportCompoundAttribute; if it has several, this takes the
        /// first one returned.
        /// </summary>
        public static ReflexIntegrationSectionTypes SectionType(this Type rowType) => rowType.GetCustomAttributes(typeof(ImportCompoundAttribute)).OfType<ImportCompoundAttribute>().First().SectionType;
        public static List<ReflexIntegrationSectionTypes> SectionTypes(this Type rowType, bool inherit = false) => Attribute.GetCustomAttributes(rowType, typeof(ImportCompoundAttribute), inherit).OfType<ImportCompoundAttribute>().Select(o => o.SectionType).ToList();

        public static void FillData<TRowType>(this Dictionary<ReflexIntegrationSectionTypes, ImportCompoundDefinition> importsByType, IEnumerable<TRowType> rows, Dictionary<Type, object> parents) where TRowType : BaseImportRow
        {
            // If no definition is registered for the row type's section, the rows are left
            // untouched; a null collection is treated as empty.
            if (importsByType.TryGetValue(SectionType(typeof(TRowType)), out var import))
            {
                foreach (var row in rows ?? Enumerable.Empty<TRowType>())
                {
                    row.FillData(import, parents);
                }
            }
        }

    }
}
