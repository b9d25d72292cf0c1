/*
 * Copies a native aggregate catalog into managed objects. The constructor reads the grid name, the
 * group and aggregate field definitions and the function names, then each group through a pointer
 * array. Every Group gets the same aggregate field array, and each Group and Polygon marshals its
 * own polygons and points in turn. All data is copied at construction and exposed read-only as
 * enumerables.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.AggregateData
{
    /// <summary>
    /// Aggregate result copied from an AcqAggregateCatalog.
    /// </summary>
    internal class Aggregates : IAggregates
    {
        private readonly Field[] groupFields;
        private readonly Field[] fields;
        private readonly string[] functionNames;
        private readonly Group[] groups;

        internal Aggregates(AcqAggregateCatalog catalog)
        {
            GridName = catalog.GridName;
            groupFields = GetFields(catalog.GroupFields);
            fields = GetFields(catalog.Fields);
            // The count for the function names comes from the aggregate field count, so the native
            // FunctionNames array is read as holding one name per aggregate field.
            functionNames = MarshalAcquireData.MarshalStringArray((uint)fields.Length, catalog.FunctionNames);

            // catalog.Groups points to an array of NumGroups pointers, each to one
            // AcqAggregateGroup; the pointers are copied out first, then each one is marshaled on
            // its own.
            IntPtr[] ptrGroups = new IntPtr[catalog.NumGroups];
            // With zero groups the native Groups pointer is never read and groups stays an empty
            // array.
            if (ptrGroups.Length != 0)
                Marshal.Copy(catalog.Groups, ptrGroups, 0, ptrGroups.Length);
            groups = new Group[ptrGroups.Length];
            // Each group is handed the shared aggregate field array, which it needs to read its
            // values by field type.
            for (int i = 0; i < groups.Length; i++)
                groups[i] = new Group(MarshalAcquireData.MarshalStructure<AcqAggregateGroup>(ptrGroups[i]), fields);
        }

        public IEnumerable<IField> GroupFields { get { return groupFields; } }

        public IEnumerable<string> FunctionNames { get { return functionNames; } }

        public IEnumerable<IField> Fields { get { return fields; } }

        public string GridName { get; private set; }

        public IEnumerable<IGroup> Groups { get { return groups; } }

        /// <summary>
        /// Builds Field objects from the parallel native arrays of names, types, lengths,
        /// precisions and aliases, Count entries each; the same method serves group fields and
        /// aggregate fields.
        /// </summary>
        private static Field[] GetFields(AcqAggregateFields acqFields)
        {
            return FieldDefinitions.GetAggregateFields(acqFields.Count, acqFields.Names, acqFields.Types,
                acqFields.Lengths, acqFields.Precisions, acqFields.Aliases);
        }
    }

    /// <summary>
    /// One group: its key, extent, polygons and one value per aggregate field.
    /// </summary>
    internal class Group : IGroup
    {
        private readonly Polygon[] polygons;
        private readonly ValueBase[] values;

        /// <summary>
        /// The extent corners are copied into new Coordinate objects, polygons are marshaled from a
        /// pointer to NumPolygons structures, and the values are read from acqData.Values with the
        /// help of the field array.
        /// </summary>
        internal Group(AcqAggregateGroup acqData, Field[] fields)
        {
            Key = acqData.Key;
            Minimum = new Coordinate(acqData.Minimum);
            Maximum = new Coordinate(acqData.Maximum);
            MarshalAcquireData.MarshalPtrToStructureArray<Polygon, AcqAggregatePolygon>(acqData.NumPolygons, acqData.Polygons, out polygons);
            MarshalAcquireData.MarshalAggregateValuesArray(acqData.Values, fields, out values);
        }

        public string Key { get; private set; }

        public ICoordinate Minimum { get; private set; }

        public ICoordinate Maximum { get; private set; }

        public IEnumerable<IPolygon> Polygons { get { return polygons; } }

        public IEnumerable<IValueBase> AggregateValues { get { return values; } }
    }

    internal class Polygon : IPolygon, IBase
    {
        /// <summary>
        /// Starts empty so Points enumerates nothing until SetData has run.
        /// </summary>
        private Coordinate[] points = new Coordinate[0];

        public IEnumerable<ICoordinate> Points { get { return points; } }

        public void SetData(IAcqBase data)
        {
            // The cast throws InvalidCastException if data is any other structure type.
            AcqAggregatePolygon acqData = (AcqAggregatePolygon)data;
            MarshalAcquireData.MarshalPtrToStructureArray<Coordinate, AcqXCoordType>(acqData.NumPoints, acqData.Points, out points);
        }
    }
}
