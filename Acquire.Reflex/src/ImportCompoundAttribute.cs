using System;

namespace Acquire.Reflex
{
    /// <summary>
    /// Attribute to denote which DataModel element of Reflex the class represents the data of.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ImportCompoundAttribute : System.Attribute
    {
        /// <summary>
        /// ParentFields defaults to no flags; the enum values are powers of two so both parent
        /// names can be combined.
        /// </summary>
        public ImportCompoundAttribute(ReflexIntegrationSectionTypes sectionType, ParentField fields = default(ParentField))
        {
            SectionType = sectionType;
            ParentFields = fields;
        }

        public ReflexIntegrationSectionTypes SectionType { get; set; }
        public ParentField ParentFields { get; set; }
        [Flags]
        public enum ParentField
        {
            ProjectName = 1,
            DrillholeName = 2,
            Id = 4
        }
    }
}
