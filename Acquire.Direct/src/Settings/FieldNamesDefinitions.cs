/*
 * Keeps six output field definitions (east, north, level, depth, dip and azimuth) and moves their
 * names between these definitions and the name fields of an AcqParamStruct3. SetData builds a
 * Definitions.Field from each struct name, and GetData writes each field's Name back, so only
 * names travel through the struct. Every setter wraps the incoming value in a new
 * Definitions.Field, so the stored object is never the instance the caller passed in. LogData
 * prints one line per name.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Names of the coordinate and survey fields used in the output
    /// </summary>
    internal class FieldNamesDefinitions :  IFieldNamesDefinitions
    {
        #region Fields

        private Definitions.Field eastField;
        private Definitions.Field northField;
        private Definitions.Field levelField;
        private Definitions.Field depthField;
        private Definitions.Field dipField;
        private Definitions.Field azimuthField;

        /// <summary>
        /// All six start as default fields, so the getters, GetData and LogData have an object to
        /// read before SetData runs.
        /// </summary>
        public FieldNamesDefinitions()
        {
            eastField = new Definitions.Field();
            northField = new Definitions.Field();
            levelField = new Definitions.Field();
            depthField = new Definitions.Field();
            dipField = new Definitions.Field();
            azimuthField = new Definitions.Field();
        }

        #endregion

        #region IFieldNames

        public Definitions.IField EastField
        {
            get { return eastField; }
            // Stores a new Definitions.Field built from value, not value itself, so the getter
            // returns a different object from the one assigned.
            set { eastField = new Definitions.Field(value); }
        }

        public Definitions.IField NorthField
        {
            get { return northField; }
            set { northField = new Definitions.Field(value); }
        }

        /// <summary>
        /// RLField is backed by levelField and maps to RLFieldName in the struct.
        /// </summary>
        public Definitions.IField RLField
        {
            get { return levelField; }
            set { levelField = new Definitions.Field(value); }
        }

        public Definitions.IField DepthField
        {
            get { return depthField; }
            set { depthField = new Definitions.Field(value); }
        }

        public Definitions.IField DipField
        {
            get { return dipField; }
            set { dipField = new Definitions.Field(value); }
        }


        public Definitions.IField AzimuthField
        {
            get { return azimuthField; }
            set { azimuthField = new Definitions.Field(value); }
        }


        #endregion

        /// <summary>
        /// Each name is wrapped twice: once here and again inside the property setter.
        /// </summary>
        internal void SetData(AcqParamStruct3 acqData)
        {
            EastField = new Definitions.Field(acqData.EastFieldName);
            NorthField = new Definitions.Field(acqData.NorthFieldName);
            RLField = new Definitions.Field(acqData.RLFieldName);
            DepthField = new Definitions.Field(acqData.DepthFieldName);
            DipField = new Definitions.Field(acqData.DipFieldName);
            AzimuthField = new Definitions.Field(acqData.AzimuthFieldName);
        }

        /// <summary>
        /// Writes names only; nothing else the field objects carry is sent to the struct.
        /// </summary>
        internal void GetData(AcqParamStruct3 acqData)
        {
            acqData.EastFieldName = EastField.Name;
            acqData.NorthFieldName = NorthField.Name;
            acqData.RLFieldName = RLField.Name;
            acqData.DepthFieldName = DepthField.Name;
            acqData.DipFieldName = DipField.Name;
            acqData.AzimuthFieldName = AzimuthField.Name;
        }
        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nField names definitions");
            writer.WriteLine("EastFieldName: " + EastField.Name);
            writer.WriteLine("NorthFieldName: " + NorthField.Name);
            writer.WriteLine("RLFieldName: " + RLField.Name);
            writer.WriteLine("DepthFieldName: " + DepthField.Name);
            writer.WriteLine("DipFieldName: " + DipField.Name);
            writer.WriteLine("AzimuthFieldName: " + AzimuthField.Name);
        }
        
    }
}
