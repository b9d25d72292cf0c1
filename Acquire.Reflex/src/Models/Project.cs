/*
 * Groups a project's name with its drillholes, QA samples and surface samples; it carries no
 * import attributes.
 */
using System.Collections.Generic;

namespace Acquire.Reflex.Models
{
    public class Project
    {
        public string ProjectName { get; set; }
        public IEnumerable<Drillhole> Drillholes { get; set; }
        public IEnumerable<QaSample> QaSamples { get; set; }
        public IEnumerable<SurfaceSample> SurfaceSamples { get; set; }
    }
}
