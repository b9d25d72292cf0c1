/*
 * Form definition with a name, a category, a read-only id and an enabled flag.
 */
namespace Acquire.Library.Automation
{
    public interface IFormDef
    {
        string Name { get; set; }

        string Category { get; set; }

        string Id { get; }

        bool Enabled { get; set; }
    }
}
