/*
 * Describes one gamma reading row for the Reflex import, with each column declared by an
 * ImportField attribute and the row bound to the EzGammaDetails section. The project and drillhole
 * names are identity fields taken from the parent, and FillData copies the parent reading's Id,
 * RunStatus and DepthStep onto the row before handing over to the base class.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using System;
using System.Collections.Generic;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.EzGammaDetails)]
    public class EzGammaSurveyPoint : BaseImportRow
    {
        /// <summary>
        /// JsonIgnore keeps these four properties out of any Json.NET read or write, so their
        /// values do not come from the reading's JSON.
        /// </summary>
        [ImportField(ElementType._char, identity: true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string ProjectName { get; set; }

        [ImportField(ElementType._char, identity: true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string DrillholeName { get; set; }

        [ImportField(ElementType._double)]
        [Newtonsoft.Json.JsonIgnore]
        public double DepthStep { get; set; }

        [ImportField(ElementType._char)]
        [Newtonsoft.Json.JsonIgnore]
        public string RunStatus { get; set; }

        [ImportField(ElementType._double)]
        public double Depth { get; set; }

        [ImportField(ElementType._char)]
        public string Id { get; set; }

        [ImportField(ElementType._double)]
        public double? Gamma { get; set; }

        [ImportField(ElementType._double)]
        public double? Speed { get; set; }

        [ImportField(ElementType._double)]
        public double? VBatt { get; set; }

        [ImportField(ElementType._double)]
        public double? Temp { get; set; }

        public override void FillData(ImportCompoundDefinition compound, Dictionary<Type, object> parents)
        {
            // parents must hold an EzGammaInOutReading under its own type, or the dictionary
            // indexer throws KeyNotFoundException; any Id read from JSON is replaced by the
            // parent's Id here.
            this.Id = ((EzGammaInOutReading)parents[typeof(EzGammaInOutReading)]).Id.ToString();
            this.RunStatus = ((EzGammaInOutReading)parents[typeof(EzGammaInOutReading)]).RunStatus;
            this.DepthStep = ((EzGammaInOutReading)parents[typeof(EzGammaInOutReading)]).DepthStep;

            // The parent values are set first, so they are already on the row when the base
            // FillData runs.
            base.FillData(compound, parents);
        }
    }
}
