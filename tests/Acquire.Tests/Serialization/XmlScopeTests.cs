using Acquire.Library.Integration;
using Acquire.Library.Xml;
using Xunit;

namespace Acquire.Tests.Serialization
{
    /// <summary>XmlScope reads an object through the factory its class names.</summary>
    public class XmlScopeTests
    {
        [Fact]
        public void JsonImportSourceIsReadFromXml()
        {
            var source = new XmlScopeFactory().CreateScope().Deserialize<JsonImportSource>("<JsonImportSource ObjectId=\"a\" />");
            Assert.Equal("a", source.ObjectId);
        }
    }
}
