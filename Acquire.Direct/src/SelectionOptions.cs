/*
 * Holds the selection settings as managed objects and converts them to and from the unmanaged
 * acQuire Direct parameter structures. The unmanaged-input constructor first runs the
 * parameterless one, so every settings object and array exists before its SetData or marshaling
 * call fills it. The AcqDirectOptions, AcqDirectSpatialSettings and AcqDirectGeophysicsParams
 * getters go the other way, building fresh unmanaged structures from the same fields on each read.
 * LogData writes those fields to a stream writer in a fixed order.
 */
using System.IO;
using System.Collections.Generic;

using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;
using Acquire.Direct.Settings;

namespace Acquire.Direct
{
    /// <summary>
    /// Internal implementation of ISelectionOptions for acQuire Direct.
    /// </summary>
    internal class SelectionOptions : ISelectionOptions
    {
        private ConnectionDetails connection;
        private FieldNamesDefinitions fieldNames;
        private CoordinateSettings coordinates;
        private CollarSettings collar;
        /// <summary>
        /// Assay, geology and geophysics selections are held as arrays that start empty rather than
        /// null, so Length checks and foreach loops work without null tests.
        /// </summary>
        private AssaySettings[] assay;
        private SurveySettings survey;
        private GeologySettings[] geology;
        private GeophysicsStreamSettings[] geophysics;
        private CombineSettings combineOptions;
        private SpatialSettings spatialOptions;

        /// <summary>
        /// Connection details managed object.
        /// </summary>
        public IConnectionDetails Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Field names managed object.
        /// </summary>
        public IFieldNamesDefinitions FieldNames
        {
            get { return this.fieldNames; }
        }

        /// <summary>
        /// Coordinates managed object.
        /// </summary>
        public ICoordinateSettings Coordinates
        {
            get { return this.coordinates; }
        }

        /// <summary>
        /// Exposes the spatial options, which are converted separately through
        /// AcqDirectSpatialSettings rather than inside AcqDirectOptions.
        /// </summary>
        public ISpatialSettings SpatialSelection
        {
            get { return this.spatialOptions; }
        }

        /// <summary>
        /// Collar settings managed object.
        /// </summary>
        public ICollarSettings Collar
        {
            get { return this.collar; }
        }

        /// <summary>
        /// Assay settings managed object.
        /// </summary>
        public IAssaySettings Assay
        {
            // Only the first assay selection is exposed here. When there are none, a new
            // AssaySettings is returned but not stored, so changes made to it are not kept by this
            // instance.
            get { return assay.Length > 0 ? this.assay[0] : new AssaySettings(); }
        }

        /// <summary>
        /// Survey settings managed object.
        /// </summary>
        public ISurveySettings Survey
        {
            get { return this.survey; }
        }

        /// <summary>
        /// Enumeration of geology settings managed object.
        /// </summary>
        public IEnumerable<IGeologySettings> Geology
        {
            get { return this.geology; }
        }

        /// <summary>
        /// Enumeration of geophysics settings managed object.
        /// </summary>
        public IEnumerable<IGeophysicsStreamSettings> Geophysics
        {
            get { return this.geophysics; }
        }

        /// <summary>
        /// Combine options for geology and assay.
        /// </summary>
        public ICombineSettings CombineOptions
        {
            get { return this.combineOptions; }
        }

        /// <summary>
        /// Assay settings.
        /// </summary>
        internal IEnumerable<IAssaySettings> AssaySettings
        {
            // Exposes the whole assay array, unlike Assay, which exposes only its first element.
            get { return assay; }
        }

        /// <summary>
        /// Creates empty selection options.
        /// </summary>
        public SelectionOptions()
        {
            this.connection = new ConnectionDetails();
            this.fieldNames = new FieldNamesDefinitions();
            this.coordinates = new CoordinateSettings();
            this.collar = new CollarSettings();
            this.assay = new AssaySettings[0];
            this.survey = new SurveySettings();
            this.geology = new GeologySettings[0];
            this.geophysics = new GeophysicsStreamSettings[0];
            this.combineOptions = new CombineSettings();
            this.spatialOptions = new SpatialSettings();
        }

        /// <summary>
        /// This method create selection settings based on unmanaged structure.
        /// </summary>
        /// <param name="connection">
        /// Acquire connection.
        /// </param>
        /// <param name="acqSettings">
        /// Acquire options.
        /// </param>
        /// <param name="acqParams">
        /// Acquire query details.
        /// </param>
        /// <param name="acqGeophysicsOptions">
        /// Geophysics query options and stream.
        /// </param>
        internal SelectionOptions(SybeViaConnection connection, AcqParamStruct4 acqSettings,
            AcqParamStruct3 acqParams, AcqGeophysParam acqGeophysicsOptions)
            : this()
        {
            // Connection, field names and coordinates all read from the same AcqParamStruct3,
            // while collar also needs the live connection.
            this.connection.SetData(acqParams);
            this.fieldNames.SetData(acqParams);
            this.coordinates.SetData(acqParams);
            this.collar.SetCollarData(connection, acqParams);

            // The greater-than-zero test keeps a zero or negative count from reaching the uint
            // cast, where -1 would become 4294967295. With no assays, the empty array from this()
            // stays in place.
            if (acqSettings.NumAssaySelections > 0)
                MarshalAcquireData.MarshalPtrToStructureArray<AssaySettings, AcqAssaySelection>(-1,
                    connection, (uint)acqSettings.NumAssaySelections, acqSettings.Assays, out assay);

            // Survey settings draw on both the base and the extended parameter structures.
            this.survey.SetData(connection, acqParams, acqSettings);

            // The geology count is passed without a cast. When it is zero, the empty geology array
            // set by this() is kept.
            if (acqParams.NumGeologySelections != 0)
                MarshalAcquireData.MarshalPtrToStructureArray<GeologySettings, AcqGeolSelection>(-1,
                    connection, acqParams.NumGeologySelections, acqParams.GeologySelections, out this.geology);

            // A null geophysics argument leaves geophysics as the empty array. Otherwise
            // NumStreams is cast to uint as given.
            if (acqGeophysicsOptions != null)
                MarshalAcquireData.MarshalPtrToStructureArray<GeophysicsStreamSettings, AcqGeophysStream>(-1,
                    connection, (uint)acqGeophysicsOptions.NumStreams, acqGeophysicsOptions.pStrm, out geophysics);

            // Combine settings merge the basic options from AcqParamStruct3 with the extended
            // options from AcqParamStruct4.
            this.combineOptions.SetData(acqParams.CombineOptions, acqSettings.CombineOptions);
        }

        /// <summary>
        /// Unmanaged parameters.
        /// </summary>
        internal AcqParamStruct4 AcqDirectOptions
        {
            get
            {
                // Each read of this property builds new structures from the current managed state
                // rather than returning a cached copy.
                AcqParamStruct4 acqDirectSettings = new AcqParamStruct4();

                AcqParamStruct3 queryData = new AcqParamStruct3();
                this.connection.GetData(queryData);
                this.fieldNames.GetData(queryData);
                this.coordinates.GetData(queryData);
                this.collar.GetCollarData(queryData);

                // MarshalArray also reports the element count through the out parameter, so
                // NumAssaySelections always matches the marshaled assays.
                acqDirectSettings.Assays = MarshalAcquireData.MarshalArray<AssaySettings, AcqAssaySelection>(
                    this.assay, out acqDirectSettings.NumAssaySelections);

                this.survey.GetData(queryData, acqDirectSettings);

                queryData.GeologySelections =
                    MarshalAcquireData.MarshalArray<GeologySettings, AcqGeolSelection>(
                    this.geology, out queryData.NumGeologySelections);

                // Both combine option structures are created here so that combineOptions.GetData
                // has objects to fill.
                queryData.CombineOptions = new AcqCombineOptions();
                acqDirectSettings.CombineOptions = new AcqCombineOptionsExt();
                this.combineOptions.GetData(queryData.CombineOptions, acqDirectSettings.CombineOptions);

                // This step comes last so that queryData is complete, including geology and
                // combine options, before it is passed in and stored as Params.
                acqDirectSettings.Params =
                    MarshalAcquireData.AllocatePointerToStructure<AcqParamStruct3>(queryData);

                return acqDirectSettings;
            }
        }

        /// <summary>
        /// Unmanaged spatial parameters.
        /// </summary>
        internal AcqSpatialSettings AcqDirectSpatialSettings
        {
            get
            {
                AcqSpatialSettings unmanagedSettings = new AcqSpatialSettings();
                // The spatial options fill a fresh structure on each read.
                this.spatialOptions.GetData(unmanagedSettings);
                return unmanagedSettings;
            }
        }

        /// <summary>
        /// Unmanaged geophysics parameters.
        /// </summary>
        internal AcqGeophysParam AcqDirectGeophysicsParams
        {
            get
            {
                AcqGeophysParam geophysicsOptions = new AcqGeophysParam();
                uint numStreams;
                // Geophysics streams are marshaled the same way as assays. The uint count is then
                // cast back to the int NumStreams field, mirroring the cast made in the
                // constructor.
                geophysicsOptions.pStrm = MarshalAcquireData.MarshalArray<
                    GeophysicsStreamSettings, AcqGeophysStream>(
                    this.geophysics, out numStreams);
                geophysicsOptions.NumStreams = (int)numStreams;
                return geophysicsOptions;
            }
        }

        /// <summary>
        /// Log result.
        /// </summary>
        /// <param name="writer">
        /// Initialized Stream Writer.
        /// </param>
        public void LogData(StreamWriter writer)
        {
            this.connection.LogData(writer);
            this.fieldNames.LogData(writer);
            this.coordinates.LogData(writer);

            // Collar and assay output get section headings written here, while the other settings
            // objects write their own output.
            writer.WriteLine("\nCollar settings");
            this.collar.LogData(writer);

            // Only the first assay selection is logged, matching what the Assay property exposes.
            if (assay.Length != 0)
            {
                writer.WriteLine("\nAssay settings");
                assay[0].LogData(writer);
            }

            survey.LogData(writer);

            // Geology exposes the same array as the field, so each element can be typed as
            // GeologySettings in the loop.
            foreach (GeologySettings geo in this.Geology)
                geo.LogData(writer);

            foreach (GeophysicsStreamSettings geophy in this.geophysics)
                geophy.LogData(writer);

            this.combineOptions.LogData(writer);
        }
    }
}
