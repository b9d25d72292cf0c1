/*
 * Adds an ESRI definition string, an EPSG code and a public datum transform to the grid
 * definition, with copy constructors that take either the base interface or the extended one.
 */
using System;

namespace Acquire.Direct.Settings
{
    public class GridDefinitionExt : GridDefinition, IGridDefinitionExt
    {
        public GridDefinitionExt(){}
        /// <summary>
        /// Copies a definition field by field.
        /// </summary>
        public GridDefinitionExt(IGridDefinition src):this()
        {
            GridName = src.GridName;
            Description = src.Description;
            Datum = src.Datum;
            Ellipsoid = src.Ellipsoid;
            Maximum = src.Maximum;
            Minimum = src.Minimum;
            ProjectionMethod = src.ProjectionMethod;
            ProjectionType = src.ProjectionType;
            Type = src.Type;
            Units = src.Units;
            Parameters = new string[0];
            // Parameters grows by one element per item, so three items resize it from 0 to 1, then
            // 2, then 3.
            foreach (string item in src.Params)
            {
                Array.Resize(ref Parameters, Parameters.Length+1);
                Parameters[Parameters.Length - 1] = item;
            }
        }
        /// <summary>
        /// The cast picks the base-interface constructor; without it, the call would resolve to
        /// this same constructor.
        /// </summary>
        public GridDefinitionExt(IGridDefinitionExt src) :  this((IGridDefinition)src)
        {
            EsriDefinition = src.EsriDefinition;
            EPSGCode = src.EPSGCode;
        }
        public string EsriDefinition { get; set; }
        public int EPSGCode {get;set;}

        /* Expose base class property */
        public string DatumTransform 
        { 
            get { return LocalDatumTransform; } 
            set { LocalDatumTransform = value; }
        }
    }
}
