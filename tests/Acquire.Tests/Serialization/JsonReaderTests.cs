/*
 * Reads one JSON object through JsonReader while the thread culture is de-DE and checks that its
 * properties come back the way XmlReader attributes do: by name, by index, by walking
 * MoveToNextAttribute with ReadAttributeValue, and back on the element named by _type.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Acquire.Library.Serialization;
using Xunit;

namespace Acquire.Tests.Serialization
{
    /// <summary>The JSON reader gives attributes as an XML reader does.</summary>
    public class JsonReaderTests
    {
        [Fact]
        public void AttributesReadAsXmlTextWhateverTheCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 1.5 as 1,5, so a reader that formatted numbers with the current culture
            // would fail the Size check.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var reader = JsonReader.Create(new StringReader("{\"_type\":\"Mail\",\"Subject\":\"Hi\",\"Size\":1.5,\"Urgent\":true,\"Note\":null}"));
                Assert.True(reader.Read());
                Assert.Equal("Hi", reader.GetAttribute("Subject", ""));
                Assert.Equal("1.5", reader.GetAttribute("Size"));
                Assert.Equal("true", reader.GetAttribute("Urgent"));
                // Index 3 is Note, whose JSON null reads back as a null attribute; _type is not
                // counted among the attributes.
                Assert.Null(reader.GetAttribute(3));

                var attributes = new List<string>();
                while (reader.MoveToNextAttribute())
                {
                    var name = reader.LocalName;
                    while (reader.ReadAttributeValue())
                    {
                        attributes.Add(name + "=" + reader.Value);
                    }
                }

                // Note still yields one value, the empty string, when read with
                // ReadAttributeValue, although GetAttribute gives null for it.
                Assert.Equal(new[] { "Subject=Hi", "Size=1.5", "Urgent=true", "Note=" }, attributes);
                Assert.True(reader.MoveToElement());
                Assert.Equal("Mail", reader.LocalName);
            }
            finally
            {
                // The culture is restored in finally so a failed assertion does not leave de-DE on
                // the thread for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
