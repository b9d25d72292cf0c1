/*
 * Holds the cache table names for each page and moves them between the native AcqCacheTables and a
 * selection. SetData copies the collar and survey names and marshals the assay, geology and
 * geophysics name arrays; geophysics is kept as one list of names per stream. GetData then writes
 * each name onto the matching page of a SelectionOptionsEx, matched by position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Names of the cache tables the engine made for each page of a selection.
    /// </summary>
    internal class CacheTables : ICacheTables
    {
        private Collection<string> assay = new Collection<string>();
        private Collection<string> geology = new Collection<string>();
        private Collection<ICollection<string>> geophysics = new Collection<ICollection<string>>();

        public string Collar { get; set; }
        public string Survey { get; set; }
        public ICollection<string> Assay { get { return assay; } }
        public ICollection<string> Geology { get { return geology; } }
        public ICollection<ICollection<string>> Geophysics { get { return geophysics; } }

        internal void SetData(AcqCacheTables acqData)
        {
            Collar = acqData.Collar;
            Survey = acqData.Survey;
            // SetData replaces the collections with new ones, so a collection obtained earlier
            // from Assay, Geology or Geophysics keeps the old names.
            assay = new Collection<string>(MarshalAcquireData.MarshalStringArray(acqData.NumAssay, acqData.Assay).ToList());
            geology = new Collection<string>(MarshalAcquireData.MarshalStringArray(acqData.NumGeology, acqData.Geology).ToList());
            StringDef[] streams;
            // Each native geophysics entry is an AcqHStringArray holding the page names of one
            // stream.
            MarshalAcquireData.MarshalPtrToStructureArray<StringDef, AcqHStringArray>(acqData.NumGeophysics, acqData.Geophysics, out streams);
            // Each stream's Str array is exposed as that stream's collection of page names.
            geophysics = new Collection<ICollection<string>>(streams.Select(s => (ICollection<string>)s.Str).ToList());
        }

        /// <summary>
        /// Gives each page of the selection its cache table name, matched by position.
        /// </summary>
        internal void GetData(SelectionOptionsEx selection)
        {
            selection.Collar.CacheTableName = Collar;
            selection.Survey.CacheTableName = Survey;
            SetNames(selection.AssaySettings, assay);
            SetNames(selection.Geology, geology);
            // i counts the streams. A stream past the end of the geophysics lists gets an empty
            // list, so with three streams and two lists every page of the third stream gets null.
            int i = 0;
            foreach (IGeophysicsStreamSettings stream in selection.Geophysics)
                SetNames(stream.Pages, i < geophysics.Count ? geophysics.ElementAt(i++) : new string[0]);
        }

        private static void SetNames(IEnumerable<IPageSettings> pages, IEnumerable<string> names)
        {
            // Pages and names are walked together: with three pages and two names the third page
            // gets null, and names beyond the last page are ignored.
            using (IEnumerator<string> name = names.GetEnumerator())
            {
                foreach (IPageSettings page in pages)
                    page.CacheTableName = name.MoveNext() ? name.Current : null;
            }
        }
    }
}
