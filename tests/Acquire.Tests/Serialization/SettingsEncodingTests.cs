using System;
using System.IO;
using System.Text;
using Acquire.Library.Security;
using Acquire.Library.Settings;
using Xunit;

namespace Acquire.Tests.Serialization
{
    public class SettingsEncodingTests
    {
        /// <summary>
        /// A secret stored with FileObfuscation decodes to the same text, as Reflex reads its key; bytes that were
        /// never encoded are not taken for a secret.
        /// </summary>
        [Fact]
        public void FileObfuscationRoundTripsAndRejectsBytesItDidNotEncode()
        {
            const string secret = "proxy-p\u00e4ssword with a long enough tail to span several cipher blocks";

            var encoded = FileObfuscation.SimpleEncode(secret);

            Assert.DoesNotContain("proxy", Encoding.UTF8.GetString(encoded));
            var secure = FileObfuscation.StringToSecureString(FileObfuscation.SimpleDecode(encoded));
            Assert.Equal(secret, FileObfuscation.SecureStringToString(secure));
            Assert.Null(FileObfuscation.StringToSecureString(" "));
            Assert.ThrowsAny<Exception>(() => FileObfuscation.SimpleDecode(Encoding.UTF8.GetBytes(secret)));
        }

        /// <summary>
        /// StringCipher salts each encryption, decrypts its own output, and throws FormatException for text that
        /// was never encrypted, such as a plain connection string.
        /// </summary>
        [Fact]
        public void StringCipherRoundTripsAndThrowsFormatExceptionForPlainText()
        {
            const string connection = "Data Source=127.0.0.1;Initial Catalog=Config;User Id=arena;Password=p\u00e4ss;Connect Timeout=30";

            var first = SystemConfigSettings.StringCipher.Encrypt(connection);
            var second = SystemConfigSettings.StringCipher.Encrypt(connection);

            Assert.NotEqual(first, second);
            Assert.DoesNotContain(";", first);
            Assert.Equal(connection, SystemConfigSettings.StringCipher.Decrypt(first));
            Assert.Equal(connection, SystemConfigSettings.StringCipher.Decrypt(second));
            Assert.Null(SystemConfigSettings.StringCipher.Decrypt(null));
            Assert.Equal(string.Empty, SystemConfigSettings.StringCipher.Decrypt("  "));
            Assert.Throws<FormatException>(() => SystemConfigSettings.StringCipher.Decrypt(connection));
        }
    }
}
