using Acquire.Library.Database;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    /// <summary>
    /// A cached group of form definitions, run on a schedule, that can send mail.
    /// </summary>
    public interface ICachedCompoundGroup
    {
        int? Id { get; set; }
        IDataStore DataStore { get; set; }
        IDatabaseAccess DataAccessProvider { get; set; }
        string Label { get; set; }
        string Description { get; set; }
        /// <summary>
        /// The list is exposed directly, so callers change the forms in place.
        /// </summary>
        List<IFormDef> FormDefs { get; }
        ISchedule Schedule { get; set; }

        bool SendMail { get; set; }
        /// <summary>
        /// Ids of mail templates used when SendMail is set.
        /// </summary>
        ICollection<int> MailTemplateIds { get; }

        /// <summary>
        /// Saves the item to the database.
        /// </summary>
        void Save();

        /// <summary>
        /// Deletes the item from the database.
        /// </summary>
        void Delete();
    }
}
