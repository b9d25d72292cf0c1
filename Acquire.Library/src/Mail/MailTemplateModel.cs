/*
 * Represents a named mail template that pairs a trigger event type with a MailModel and an
 * optional database id. It is built either from values or from a database row dictionary. It saves
 * or deletes itself through IDatabaseAccess.
 */
namespace Acquire.Library.Mail
{
    using System;
    using System.Collections.Generic;

    using Acquire.Library.Database;

    public class MailTemplateModel
    {
        #region Constructors and Destructors

        public MailTemplateModel(
            string name,
            MailTriggerEventType triggerEventType,
            MailModel mailModel,
            int? mailTemplateId = null)
        {
            if (mailModel == null)
            {
                throw new ArgumentNullException(nameof(mailModel));
            }

            this.Name = name;
            this.TriggerEventType = triggerEventType;
            this.MailModel = mailModel;
            this.MailTemplateId = mailTemplateId;
        }

        public MailTemplateModel(Dictionary<string, object> fields)
        {
            // The row must hold MAILTEMPLATEID, NAME, MAILTRIGGEREVENTTYPE and MAILDATA; a missing
            // key throws KeyNotFoundException, and a non-string trigger or data value fails its
            // cast.
            this.MailTemplateId = DatabaseAccess.GetIntFromObject(fields["MAILTEMPLATEID"]);
            this.Name = fields["NAME"].ToString();
            // An unrecognised trigger name falls back to Failure; Enum.TryParse also accepts
            // numeric strings such as "1".
            this.TriggerEventType = MailTriggerEventType.Failure;
            if (Enum.TryParse((string)fields["MAILTRIGGEREVENTTYPE"], out MailTriggerEventType retreivedType))
            {
                this.TriggerEventType = retreivedType;
            }

            // This path skips the null check of the other constructor, so MailModel holds whatever
            // the deserializer returns.
            this.MailModel = MailModel.DeserializeMailModel((string)fields["MAILDATA"]);
        }

        #endregion

        #region Public Properties

        public int? MailTemplateId { get; set; }

        public string Name { get; set; }

        public MailTriggerEventType TriggerEventType { get; set; }

        public MailModel MailModel { get; set; }

        #endregion

        #region Public Methods and Operators

        public static MailTemplateModel Create(Dictionary<string, object> fields)
        {
            return new MailTemplateModel(fields);
        }

        public void Save(IDatabaseAccess dataAccessContext)
        {
            dataAccessContext.Save(this);
        }

        public void Delete(IDatabaseAccess dataAccessContext)
        {
            // A null context skips the delete but the id is still cleared, so the object looks
            // unsaved either way.
            dataAccessContext?.Delete(this);
            this.MailTemplateId = null;
        }

        #endregion
    }
}
