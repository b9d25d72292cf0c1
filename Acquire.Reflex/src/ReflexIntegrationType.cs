/*
 * Names the integration "Reflex" and lists every ReflexIntegrationSectionTypes enum name as its
 * section types.
 */
using Acquire.Library.Integration;
using System;
using System.Collections.Generic;

namespace Acquire.Reflex
{
    public class ReflexIntegrationType : IIntegrationType
    {
        public string Label => "Reflex";

        public IEnumerable<string> SectionTypes => Enum.GetNames(typeof(ReflexIntegrationSectionTypes));
    }
}
