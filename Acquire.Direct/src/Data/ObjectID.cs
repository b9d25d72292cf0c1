namespace Acquire.Direct.Data
{
    /// <summary>
    /// A hole named by its name and project code.
    /// </summary>
    internal class ObjectID : IObjectID
    {
        internal ObjectID(string name, string projectCode)
        {
            Name = name;
            ProjectCode = projectCode;
        }

        public string Name { get; private set; }

        public string ProjectCode { get; private set; }
    }
}
