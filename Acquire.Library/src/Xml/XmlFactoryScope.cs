namespace Acquire.Library.Xml
{
    /// <summary>
    /// How long a registered factory lasts, from the whole AppDomain down to a single XmlScope.
    /// </summary>
    public enum XmlFactoryScope
    {
        /// <summary>
        /// Factory will exist for the life of the current application domain
        /// </summary>
        Global,
        /// <summary>
        /// Factory will be used within a Xml conversion until the XML Reader/Writer is destroyed
        /// (eg RequestBlob)
        /// </summary>
        XmlScopeFactory,
        /// <summary>
        /// Factory will only be used within a single XmlScope
        /// </summary>
        XmlScope
    }
}
