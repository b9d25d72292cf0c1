/*
 * Loads every mail template row through the database layer and wraps each in a MailTemplateModel;
 * a row that fails to convert makes the whole call throw.
 */
namespace Acquire.Library.Mail
{
    using System.Collections.Generic;

    using Acquire.Library.Database;

    public static class MailTemplateExtensions
    {
        public static IEnumerable<MailTemplateModel> GetMailTemplates(IDatabaseAccess databaseAccess)
        {
            var templates = new List<MailTemplateModel>();
            var templateRows = databaseAccess.LoadMailTemplates();

            foreach (var row in templateRows)
            {
                templates.Add(new MailTemplateModel(row));
            }

            return templates;
        }
    }
}
