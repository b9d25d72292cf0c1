namespace Acquire.Library.Xml
{
    /// <summary>
    /// A string writer that reports the encoding the XML settings ask for, so the declaration an
    /// XmlWriter writes into a string names that encoding rather than UTF-16.
    /// </summary>
    internal class StringWriterWithEncoding : System.IO.StringWriter
    {
        private readonly System.Text.Encoding encoding;

        /// <summary>A null encoding keeps the string writer's own (UTF-16).</summary>
        public StringWriterWithEncoding(
            System.Text.StringBuilder builder, System.IFormatProvider formatProvider, System.Text.Encoding encoding)
            : base(builder, formatProvider)
        {
            this.encoding = encoding;
        }

        public override System.Text.Encoding Encoding
        {
            get
            {
                return this.encoding ?? base.Encoding;
            }
        }
    }
}
