using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.AggregateData;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;

namespace Acquire.Direct.Marshaling
{
    /// <summary>
    /// The MarshalAcquireData class contains a number of functions to convert between the
    /// acquire C# data interface and the unmanaged types used within the Acquire environment.
    ///
    /// The library functions will return unmanaged memory for the data elements requested.
    /// The routines in this class convert the data into a more manageable C# type.
    /// </summary>
    internal static class MarshalAcquireData
    {
        #region Pointers to Arrays of Marshalled Structures

        /// <summary>
        /// Marshalls an array of acquire structures to an Acquire.Direct.Data.IBase array.
        /// </summary>
        /// <typeparam name="T">Acquire.Direct.Data.IBase</typeparam>
        /// <typeparam name="Tacq">Acquire Unmanaged Type</typeparam>
        /// <param name="numElements">Number of elements in the array</param>
        /// <param name="acqData">Unmanaged memory containing structure data.</param>
        /// <param name="acquireDataArray">An C# array of Acquire.Direct.Data.IBase items.</param>
        internal static void MarshalPtrToStructureArray<T, Tacq>(uint numElements, IntPtr acqData, out T[] acquireDataArray)
            where T : IBase, new()
            where Tacq : IAcqBase
        {
            // The managed array always has numElements entries, so a count of zero yields an empty
            // array and acqData is never read.
            acquireDataArray = new T[numElements];
            if (numElements != 0)
            {
                var pData = new IntPtr[numElements];
                // The unmanaged block is an array of pointers, one per structure, so the pointers
                // are copied first and each is dereferenced separately.
                Marshal.Copy(acqData, pData, 0, (int)numElements);
                for (var i = 0; i < numElements; i++)
                {
                    acquireDataArray[i] = new T();
                    // Each element is built with the parameterless constructor and then filled,
                    // which is why T requires new().
                    acquireDataArray[i].SetData(MarshalStructure<Tacq>(pData[i]));
                }
            }
        }

        /// <summary>
        /// Same pointer-array layout as the overload above, but each element also receives the
        /// caller's index, its own position i and the connection, so it can refer back to its
        /// source.
        /// </summary>
        internal static void MarshalPtrToStructureArray<T, Tacq>(int index, SybeViaConnection connection, uint numElements, IntPtr acqData, out T[] acquireDataArray)
            where T : ISelectionBase, new()
            where Tacq : IAcqBase
        {
            acquireDataArray = new T[numElements];
            if (numElements != 0)
            {
                var pData = new IntPtr[numElements];
                // The cast to int is required by Marshal.Copy; counts above int.MaxValue would not
                // fit.
                Marshal.Copy(acqData, pData, 0, (int)numElements);
                for (var i = 0; i < numElements; i++)
                {
                    acquireDataArray[i] = new T();
                    acquireDataArray[i].SetData(index, i, connection, MarshalStructure<Tacq>(pData[i]));
                }
            }
        }

        /// <summary>
        /// Marshalls a segment of memory into a given strongly typed array, T[], of structures.
        /// The Memory Segment represents one of the projection properties.
        /// </summary>
        /// <typeparam name="T">Acquire Projection Class</typeparam>
        /// <typeparam name="Tacq">Acquire Unmanaged Representation</typeparam>
        /// <typeparam name="Tparam">Class used to initialize the projection properties</typeparam>
        /// <param name="numElements">Number of elements in the list</param>
        /// <param name="acqData">unmanaged memory containing projection data</param>
        /// <param name="param">Marshalled representation of the projection</param>
        /// <param name="acquireDataArray">The projection property array</param>
        internal static void MarshalStructureArray<T, Tacq, Tparam>(uint numElements, IntPtr acqData, Tparam param, out T[] acquireDataArray)
            where T : IDefinitionBase, new()
            where Tacq : IAcqBase
            where Tparam : class
        {
            // Unlike the pointer-array overloads, this one reads a contiguous block of structures
            // laid out back to back.
            acquireDataArray = new T[numElements];
            if (numElements != 0)
            {
                var pAcqData = acqData;
                for (var i = 0; i < numElements; i++)
                {
                    acquireDataArray[i] = new T();
                    acquireDataArray[i].SetData(MarshalStructure<Tacq>(pAcqData), param);
                    // Advances by the marshalled size of Tacq, not the managed size; for example
                    // three structures of 24 bytes sit at offsets 0, 24 and 48.
                    pAcqData += Marshal.SizeOf(typeof(Tacq));
                }
            }
        }

        /// <summary>
        /// Marshals an unmanaged <see cref="AcqAggregate"/> array to an Aggregate.Values data type.
        /// </summary>
        /// <param name="pointerAcqData">The field to initialize</param>
        /// <param name="fields">The fields used to initialize the values in the array</param>
        /// <param name="values">The values to initialize</param>
        internal static void MarshalAggregateValuesArray(IntPtr pointerAcqData, Field[] fields, out ValueBase[] values)
        {
            // One value per field: the field count, not a count read from memory, decides how many
            // AcqAggregate entries are read.
            values = new ValueBase[fields.Length];
            if (fields.Length != 0)
            {
                var pAcqData = pointerAcqData;
                for (var i = 0; i < fields.Length; i++)
                {
                    var acqvalue = MarshalStructure<AcqAggregate>(pAcqData);
                    // The value object is chosen from the field type first, so fields[i] must
                    // describe the i-th entry in the unmanaged block.
                    values[i] = ValueBase.CreateValue(fields[i].Type);
                    values[i].SetData(acqvalue);
                    // Entries are contiguous AcqAggregate structures, so each step moves by the
                    // marshalled structure size.
                    pAcqData += Marshal.SizeOf(typeof(AcqAggregate));
                }
            }
        }

        /// <summary>
        /// Marshalls a segment of memory into a structure of type T
        /// </summary>
        /// <typeparam name="T">Structure Type</typeparam>
        /// <param name="acqData">Marshalled representation</param>
        /// <returns>T structure</returns>
        internal static T MarshalStructure<T>(IntPtr acqData)
        {
            // Copies the unmanaged bytes into a new managed instance; later changes to the native
            // memory are not seen by the result.
            return (T)Marshal.PtrToStructure(acqData, typeof(T));
        }

        #endregion Pointers to Arrays of Marshalled Structures

        #region Pointers to Arrays of Marshalled Base Types

        /// <summary>
        /// Marshalls a segment of memory into a byte array
        /// </summary>
        /// <param name="numElements">Number of elements in the array</param>
        /// <param name="acqData">Unmanaged memory containing the array</param>
        /// <returns>byte array</returns>
        internal static byte[] MarshalByteArray(uint numElements, IntPtr acqData)
        {
            // numElements is unsigned, so the zero check is the only guard needed before copying.
            var array = new byte[numElements];
            if (numElements != 0)
            {
                Marshal.Copy(acqData, array, 0, (int)numElements);
            }
            return array;
        }

        /// <summary>
        /// Marshalls segment of memory into a short array
        /// </summary>
        /// <param name="numElements">Number of elements in the array</param>
        /// <param name="acqData">Unmanaged memory containing the array</param>
        /// <returns>Short[] array</returns>
        internal static short[] MarshalShortArray(int numElements, IntPtr acqData)
        {
            var data = new short[numElements];
            // Uses a greater-than-zero check because the count is signed; a negative count still
            // fails earlier when the array is allocated.
            if (numElements > 0)
            {
                Marshal.Copy(acqData, data, 0, numElements);
            }
            return data;
        }

        /// <summary>
        /// Marshalls a segment of memory into an array of integers
        /// </summary>
        /// <param name="numElements">Number of elements in the unmanaged array</param>
        /// <param name="acqData">Unmanaged array</param>
        /// <returns>A managed array of Int32</returns>
        internal static int[] MarshalIntArray(int numElements, IntPtr acqData)
        {
            var data = new int[numElements];
            if (numElements > 0)
            {
                Marshal.Copy(acqData, data, 0, numElements);
            }
            return data;
        }

        /// <summary>
        /// Copies a byte array to a new unmanaged memory allocation
        /// </summary>
        /// <param name="array">Byte array</param>
        /// <returns>Pointer to the newly allocated memory.</returns>
        internal static IntPtr CopyToPointer(byte[] array)
        {
            // The caller owns this CoTaskMem block and must release it with Marshal.FreeCoTaskMem
            // or hand it to code that does.
            var pointerToMemory = Marshal.AllocCoTaskMem(array.Length);
            Marshal.Copy(array, 0, pointerToMemory, array.Length);
            return pointerToMemory;
        }

        /// <summary>
        /// Copies a byte array to a new unmanaged memory allocation with provides
        /// the number of elements. Useful to fit the required `out uint' parameters
        /// required for some of the DLL functions imported.
        /// </summary>
        /// <param name="array">Array</param>
        /// <param name="size">total number of elements in the array</param>
        /// <returns>Pointer to the unmanaged representation</returns>
        internal static IntPtr CopyToPointer(byte[] array, out uint size)
        {
            // The size is taken before the copy so callers can pass the pointer and its length
            // together to a native function.
            size = (uint)array.Length;
            return CopyToPointer(array);
        }

        /// <summary>
        /// Copies a string array to unmanaged memory
        /// </summary>
        /// <param name="strArray">String array</param>
        /// <returns>Pointer to the unmanaged memory representation</returns>
        internal static IntPtr CopyToPointer(string[] strArray)
        {
            // Allocates only the pointer table; each string is a separate CoTaskMem allocation
            // that must also be freed.
            var pPointers = Marshal.AllocCoTaskMem(strArray.Length * Marshal.SizeOf(typeof(IntPtr)));
            for (var i = 0; i < strArray.Length; ++i)
            {
                // Strings are converted to ANSI, so characters outside the current code page are
                // lost.
                Marshal.WriteIntPtr(pPointers, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToCoTaskMemAnsi(strArray[i]));
            }
            return pPointers;
        }

        /// <summary>
        /// Copies a List<string> array to unmanaged memory
        /// </summary>
        /// <param name="strArray">List<string> array</param>
        /// <returns>Pointer to the unmanaged memory representation</returns>
        internal static IntPtr CopyToPointer(List<string> strArray)
        {
            // Same layout as the string-array overload: a table of pointers to separately
            // allocated ANSI strings.
            var pPointers = Marshal.AllocCoTaskMem(strArray.Count * Marshal.SizeOf(typeof(IntPtr)));
            for (var i = 0; i < strArray.Count; i++)
            {
                Marshal.WriteIntPtr(pPointers, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToCoTaskMemAnsi(strArray[i]));
            }
            return pPointers;
        }

        /// <summary>
        /// Writes only each field's Name, in enumeration order, as an array of ANSI string
        /// pointers.
        /// </summary>
        internal static IntPtr CopyToPointer(System.Collections.ObjectModel.Collection<IField> fields)
        {
            var pPointers = Marshal.AllocCoTaskMem(fields.Count * Marshal.SizeOf(typeof(IntPtr)));
            var i = 0;
            foreach (var field in fields)
            {
                Marshal.WriteIntPtr(pPointers, i * Marshal.SizeOf(typeof(IntPtr)), Marshal.StringToCoTaskMemAnsi(field.Name));
                i++;
            }
            return pPointers;
        }

        /// <summary>
        /// Copies a string array to unmanaged memory with size return
        /// </summary>
        /// <param name="strArray">String array</param>
        /// <param name="size">Number of elements</param>
        /// <returns>Pointer to the unmanaged memory representation</returns>
        internal static IntPtr CopyToPointer(string[] strArray, out uint size)
        {
            // The count is reported separately because the pointer table carries no length or
            // terminator.
            size = (uint)strArray.Length;
            return CopyToPointer(strArray);
        }

        /// <summary>
        /// Copies a string array to unmanaged memory with size return
        /// </summary>
        /// <param name="strArray">String array</param>
        /// <param name="size">Number of elements</param>
        /// <returns>Pointer to the unmanaged memory representation</returns>
        internal static IntPtr CopyToPointer(string[] strArray, out int size)
        {
            size = strArray.Length;
            return CopyToPointer(strArray);
        }

        #endregion Marshals an array of base types to unmanaged memory

        #region Marshals a C# array of acquire support types to an unmanaged array

        /// <summary>
        /// Marshals a C# array of acquire support types to an unmanaged array
        ///
        /// The support types are used to populate acquire types. This function
        /// assumes you will be marshalling an array of those support types so you
        /// use this function only when you need a correctly sized array.
        /// </summary>
        /// <typeparam name="T">The C# Acquire support type</typeparam>
        /// <typeparam name="acqType">The managed version of the support type</typeparam>
        /// <param name="array">An array of acquire support types</param>
        internal static IntPtr MarshalArray<T, acqType>(T[] array)
            where T : ISelectionBase
            where acqType : IAcqBase, new()
        {
            // create the unmanaged array pointer.
            var pArray = Marshal.AllocCoTaskMem(array.Length * Marshal.SizeOf(typeof(IntPtr)));

            // Every slot gets a structure, even for null entries, so native code sees a
            // full-length array of valid pointers.
            for (var i = 0; i < array.Length; i++)
            {
                acqType objMember = new acqType();
                // A null entry leaves the default-constructed structure unchanged.
                if (array[i] != null)
                    array[i].GetData(objMember);
                // Each structure is its own allocation, so freeing the table alone leaves the
                // element blocks allocated.
                Marshal.WriteIntPtr(pArray, i * Marshal.SizeOf(typeof(IntPtr)), AllocatePointerToStructure(objMember));
            }
            return pArray;
        }

        /// <summary>
        /// Marshals a C# array of acquire support types to an unmanaged array
        ///
        /// The support types are used to populate acquire types. This function
        /// assumes you will be marshalling an array of those support types so you
        /// use this function only when you need a correctly sized array.
        /// </summary>
        /// <typeparam name="T">The C# Acquire support type</typeparam>
        /// <typeparam name="acqType">The managed type to export</typeparam>
        /// <param name="array">The  acquire support types</param>
        /// <param name="numElements">Number of elements in the array</param>
        internal static IntPtr MarshalArray<T, acqType>(T[] array, out uint numElements)
            where T : ISelectionBase
            where acqType : IAcqBase, new()
        {
            // Reports the element count because the returned pointer table has no terminator.
            numElements = (uint)array.Length;
            return MarshalArray<T, acqType>(array);
        }

        /// <summary>
        /// Marshals a C# array of acquire support types to an unmanaged array
        ///
        /// The support types are used to populate acquire types. This function
        /// assumes you will be marshalling an array of those support types so you
        /// use this function only when you need a correctly sized array.
        /// </summary>
        /// <typeparam name="T">The C# Acquire support type</typeparam>
        /// <typeparam name="acqType">The managed type to export</typeparam>
        /// <param name="array">The  acquire support types</param>
        /// <param name="numElements">Number of elements in the array</param>
        internal static IntPtr MarshalArray<T, acqType>(T[] array, out int numElements)
            where T : ISelectionBase
            where acqType : IAcqBase, new()
        {
            // Signed-count variant for native functions whose count parameter is an int.
            numElements = array.Length;
            return MarshalArray<T, acqType>(array);
        }

        #endregion Marshal a C# array of acquire support types to an unmanaged array

        #region Marshal an unmanaged array to a C# representation

        /// <summary>
        /// Copies an unmanaged array to a string array representation
        /// </summary>
        /// <param name="numElements">Number of elements in the string array</param>
        /// <param name="pData">Unmanaged memory containing the string array</param>
        /// <returns>An array of strings</returns>
        internal static string[] MarshalStringArray(uint numElements, IntPtr pData)
        {
            // The unmanaged data is an array of string pointers; each is read as a null-terminated
            // ANSI string.
            var stringArray = new string[numElements];
            if (numElements != 0)
            {
                var pStrings = new IntPtr[numElements];
                Marshal.Copy(pData, pStrings, 0, (int)numElements);
                for (var i = 0; i < numElements; i++)
                {
                    // Marshal.PtrToStringAnsi returns null for a zero pointer, so null entries
                    // come back as null strings.
                    stringArray[i] = Marshal.PtrToStringAnsi(pStrings[i]);
                }
            }
            return stringArray;
        }

        #endregion Marshal an unmanaged array to a C# representation

        #region CPP compatibility (Marshalling of AA / basic C# representation to memory)

        /// <summary>
        /// Allocate memory to copy the managed structure to unmanaged memory
        /// </summary>
        /// <typeparam name="T">CPP compatible hard type</typeparam>
        /// <param name="acqData">Structure to copy</param>
        /// <returns>Pointer to unmanaged memory</returns>
        internal static IntPtr AllocatePointerToStructure<T>(T acqData)
        {
            // Reserve the memory for the structure.
            var acqMemory = Marshal.AllocCoTaskMem(Marshal.SizeOf(acqData));
            // Copy the hard structure to unmanaged memory
            Marshal.StructureToPtr(acqData, acqMemory, false);
            // Passing false to StructureToPtr is correct here because the block is fresh and holds
            // nothing to release.
            return acqMemory;
        }

        /// <summary>
        /// Converts a string array to unmanaged memory that is compatible with the HString
        /// data type of a CPP module.
        /// </summary>
        /// <param name="fields">string[] data</param>
        /// <returns>Pointer to unmanaged memory</returns>
        internal static IntPtr MarshalToHStringArray(string[] fields)
        {
            // The returned structure points to a pointer table built by CopyToPointer, so three
            // levels of allocation are created.
            var fieldNames = new AcqHStringArray();
            fieldNames.Count = fields.Length;
            // Str holds one pointer per field name, matching Count.
            fieldNames.Str = CopyToPointer(fields);

            return AllocatePointerToStructure(fieldNames);
        }

        /// <summary>
        /// Allocates memory to store an empty array structure.
        /// </summary>
        /// <returns>Pointer</returns>
        internal static IntPtr CreatePtrToHWordArray()
        {
            // Creates an empty array for native code to fill; Count 0 with a zero pointer marks it
            // as having no data.
            var hArray = new AcqHWordArray();
            hArray.Count = 0;
            hArray.Val = IntPtr.Zero;
            return AllocatePointerToStructure(hArray);
        }

        /// <summary>
        /// Allocates memory to store an empty string array structure
        /// </summary>
        /// <returns>Pointer</returns>
        internal static IntPtr CreatePtrToHStringArray()
        {
            var hArray = new AcqHStringArray();
            hArray.Count = 0;
            hArray.Str = IntPtr.Zero;
            return AllocatePointerToStructure(hArray);
        }

        /// <summary>
        /// Converts the managed native memory structure of a hword array into a C# short array[]
        /// </summary>
        /// <param name="ptrToHWordArray">Unmanaged representation of the data structure</param>
        /// <returns>Managed representation of the data structure</returns>
        internal static short[] GetFromHWordArray(IntPtr ptrToHWordArray)
        {
            var hArray = MarshalStructure<AcqHWordArray>(ptrToHWordArray);
            // Count is signed, so a non-positive count yields an empty array without reading Val.
            return hArray != null ? MarshalShortArray(hArray.Count, hArray.Val) : new short[0];
        }

        /// <summary>
        /// Converts the managed native memory structure of a hstring array into a C# string[]
        /// </summary>
        /// <param name="ptrToHStringArray">Unmanaged representation of the data structure</param>
        /// <returns>Managed representation of the data structure</returns>
        internal static string[] GetFromHStringArray(IntPtr ptrToHStringArray)
        {
            var hArray = MarshalStructure<AcqHStringArray>(ptrToHStringArray);
            // The signed Count is cast to uint; a negative count would become a very large value.
            return hArray != null ? MarshalStringArray((uint)hArray.Count, hArray.Str) : new string[0];
        }

        /// <summary>
        /// Allocates an empty assay-code structure for native code to fill, with no entries and a
        /// zero info pointer.
        /// </summary>
        internal static IntPtr CreatePtrToAssayCodes()
        {
            // reserve the assay code structure
            var codeStructure = new AcqAssays();
            // Count and pInfo are set together so the structure never claims entries it does not
            // have.
            codeStructure.Count = 0;
            // make it a null pointer
            codeStructure.pInfo = IntPtr.Zero;
            // march it to memory
            return AllocatePointerToStructure(codeStructure);
        }

        #endregion CPP compatibility (Marshalling of AA / basic C# representation to memory)
    }
}
