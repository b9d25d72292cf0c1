/*
 * Carries one database setting: its context, name, column type, and either a single or a complex
 * value.
 */
namespace Acquire.Library.Settings
{
    public class DatabaseSettingModel
    {
        public string Context { get; set; }
        public string Name { get; set; }
        public Database.ElementType Datatype { get; set; }
        public object SingleValue { get; set; }
        public object ComplexValue { get; set; }
    }
}
