using System;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Definitions
{
    /// <summary>
    /// Utility class to initialize collections of fields.
    /// </summary>
    internal static class FieldDefinitions
    {
        /// <summary>
        /// Create a list of field definitions.
        /// </summary>
        /// <param name="fieldNames">Array of short hand names.</param>
        /// <param name="ptrToTypes">Pointer to the unmanaged array of the field types.<see cref="AcqType"/></param>
        /// <param name="ptrToLengths">Pointer to the unmanaged array of the field lengths. * Uses -1 for unknown length.</param>
        /// <param name="ptrToPrecisions">Pointer to the unmanaged array of field precisions.  * Uses -1 for inherent precision, 1000 for unknown precision.</param>
        /// <returns>Legacy Array of fields</returns>
        internal static Field[] GetFields(string[] fieldNames, IntPtr ptrToTypes, IntPtr ptrToLengths, IntPtr ptrToPrecisions)
        {
            // All three arrays are read before any native array is destroyed, because destroying
            // it releases the memory just read.
            var fieldtypes = MarshalAcquireData.GetFromHWordArray(ptrToTypes);
            var fieldLengths = MarshalAcquireData.GetFromHWordArray(ptrToLengths);
            var fieldPrecisions = MarshalAcquireData.GetFromHWordArray(ptrToPrecisions);
            // release the unmanaged memory
            AcqInterfaceNativeMethods.AcqHDestroyHWordArray(ptrToTypes);
            AcqInterfaceNativeMethods.AcqHDestroyHWordArray(ptrToLengths);
            AcqInterfaceNativeMethods.AcqHDestroyHWordArray(ptrToPrecisions);

            // The names decide the field count; each native array must have at least that many
            // entries.
            var fields = new Field[fieldNames.Length];
            for (var i = 0; i < fields.Length; i++)
            {
                fields[i] = new Field(fieldNames[i], fieldtypes[i], fieldLengths[i], fieldPrecisions[i]);
            }
            return fields;
        }

        /// <summary>
        /// Overload of the fields, also reading the units of each field.
        /// </summary>
        internal static Field[] GetFields(string[] fieldNames, IntPtr ptrToTypes, IntPtr ptrToLengths, IntPtr ptrToPrecisions, IntPtr ptrToUnits)
        {
            // Units are read and released before the base overload runs, which releases the other
            // three arrays.
            var units = MarshalAcquireData.GetFromHStringArray(ptrToUnits);
            // release the unmanaged memory
            AcqInterfaceNativeMethods.AcqHDestroyHStrArray(ptrToUnits);

            var fields = GetFields(fieldNames, ptrToTypes, ptrToLengths, ptrToPrecisions);
            for (var i = 0; i < fields.Length; i++)
            {
                // units must have at least as many entries as fieldNames.
                fields[i].Units = units[i];
            }
            return fields;
        }

        /// <summary>
        /// Create an Aggregate Field
        /// </summary>
        /// <param name="numFields">Number of fields to generate</param>
        /// <param name="ptrToFieldNames">Pointer to list of Field Names</param>
        /// <param name="ptrToTypes">Pointer to list of Field Types</param>
        /// <param name="ptrToLengths">Pointer to list of field lengths</param>
        /// <param name="ptrToPrecisions">Pointer to list of field precisions</param>
        /// <param name="ptrToAliases">Pointer to list of the aliases</param>
        /// <returns>Array of named Fields</returns>
        internal static Field[] GetAggregateFields(int numFields, IntPtr ptrToFieldNames, IntPtr ptrToTypes, IntPtr ptrToLengths, IntPtr ptrToPrecisions, IntPtr ptrToAliases)
        {
            // These arrays are read but not released here; the caller keeps ownership of the
            // unmanaged memory.
            var names = MarshalAcquireData.MarshalStringArray((uint)numFields, ptrToFieldNames);
            var fieldtypes = MarshalAcquireData.MarshalIntArray(numFields, ptrToTypes);
            var fieldLengths = MarshalAcquireData.MarshalIntArray(numFields, ptrToLengths);
            var fieldPrecisions = MarshalAcquireData.MarshalIntArray(numFields, ptrToPrecisions);
            var aliases = MarshalAcquireData.MarshalStringArray((uint)numFields, ptrToAliases);
            // All five arrays must hold numFields entries; names sets the loop bound.
            var fields = new Field[names.Length];
            for (var i = 0; i < names.Length; i++)
            {
                fields[i] = new Field(names[i], fieldtypes[i], fieldLengths[i], fieldPrecisions[i], aliases[i]);
            }
            return fields;
        }

        /// <summary>
        /// Generates a list of borehole object IDs, from names and projects.
        /// </summary>
        /// <param name="ptrToHoleIDs">HoleIDs unmanaged array.</param>
        /// <param name="ptrToProjects">Projects unmanaged array.</param>
        /// <returns>ObjectID Array</returns>
        internal static ObjectID[] GetObjectIDs(IntPtr ptrToHoleIDs, IntPtr ptrToProjects)
        {
            // Both arrays are read before release, and the projects array must be at least as long
            // as the hole IDs.
            var holeids = MarshalAcquireData.GetFromHStringArray(ptrToHoleIDs);
            var projects = MarshalAcquireData.GetFromHStringArray(ptrToProjects);
            // release the unmanaged memory
            AcqInterfaceNativeMethods.AcqHDestroyHStrArray(ptrToHoleIDs);
            AcqInterfaceNativeMethods.AcqHDestroyHStrArray(ptrToProjects);

            var ids = new ObjectID[holeids.Length];
            for (var i = 0; i < ids.Length; i++)
            {
                // Hole ID and project are paired by position.
                ids[i] = new ObjectID(holeids[i], projects[i]);
            }
            return ids;
        }

        /// <summary>
        /// Generate an array of assay definitions.
        /// </summary>
        /// <param name="ptrToAssayCodes">Unmanaged AcqAssayField array</param>
        /// <returns>Assay Field Array</returns>
        internal static AssayField[] GetAssayFields(IntPtr ptrToAssayCodes)
        {
            // The returned structure is read before the native memory is destroyed.
            var codeStructure = MarshalAcquireData.MarshalStructure<AcqAssays>(ptrToAssayCodes);
            AssayField[] definitions;
            // Codes lie contiguously at pInfo, so they go through the block-reading overload.
            MarshalAcquireData.MarshalStructureArray<AssayField, AcqAssayCode, object>(codeStructure.Count, codeStructure.pInfo, null, out definitions);
            // release the unmanaged memory
            AcqInterfaceNativeMethods.AcqHDestroyAcqAssays(ptrToAssayCodes);

            return definitions;
        }

        /// <summary>
        /// Sends the fields to the log file.
        /// </summary>
        /// <param name="writer">Log file stream.</param>
        /// <param name="fields">C# implement of an Acquire DLL type.</param>
        internal static void LogFields(StreamWriter writer, Field[] fields)
        {
            // Fields are logged in array order; a null entry would fail here.
            foreach (var field in fields)
            {
                field.LogData(writer);
            }
        }
    }
}
