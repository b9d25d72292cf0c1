using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Acquire.Library.Security
{
	/// <summary>
	/// Simple Method for Encrypting and Decrypting files - NOT entirely secure, this will keep out prying eyes, but IT IS NOT BULLETPROOF
	/// </summary>
	#pragma warning disable CA1307 // Specify StringComparison
	public static class FileObfuscation
	{
		/// <summary>
		/// Symmetric encryption key
		/// </summary>
		const string SymmetricKey = "REPLACE_WITH_KEY";

		/// <summary>
		/// Initialization vector for symmetric encryption
		/// </summary>
		const string InitaliseVector = "kejsbgoekzkvjeof";

		/// <summary>
		/// Simple Decrypt
		/// </summary>
		/// <param name="encodedValue">The input encoded value</param>
		/// <returns>Decrypted value in string format</returns>
		public static string SimpleDecode(byte[] encodedValue)
		{
			// Reverses SimpleEncode step by step: inflate first, then decrypt, then read the bytes
			// as UTF-8. Swapping the first two steps would hand ciphertext to the inflater.
			return Encoding.UTF8.GetString(SymmetricDecrypt(Decompress(encodedValue)));
		}

		/// <summary>
		/// Simple Encrypt
		/// </summary>
		/// <param name="valueToEncode">The input value to encode</param>
		/// <returns>Encrypted value in byte array</returns>
		public static byte[] SimpleEncode(string valueToEncode)
		{
			// Encryption runs before compression, so the stored bytes are a deflate stream of the
			// ciphertext. SimpleDecode must inflate before it decrypts.
			return Compress(SymmetricEncrypt(Encoding.UTF8.GetBytes(valueToEncode)));
		}

		/// <summary>
		/// Converts a standard string into a secure string
		/// </summary>
		/// <param name="value">The input string</param>
		/// <returns>The secure string, or null if the input is empty</returns>
		public static SecureString StringToSecureString(string value)
		{
			// Whitespace-only input also returns null rather than an empty SecureString, so
			// callers must handle null.
			if (string.IsNullOrWhiteSpace(value))
			{
				return null;
			}

			var result = new SecureString();
			foreach (var ch in value)
			{
				result.AppendChar(ch);
			}
			return result;
		}

		/// <summary>
		/// Converts a secure string back into a standard string
		/// </summary>
		/// <param name="value">The input secure string</param>
		/// <returns>Plain text secure string</returns>
		public static string SecureStringToString(SecureString value)
		{
			var pointer = IntPtr.Zero;
			try
			{
				// The plain text is copied into unmanaged memory, and the finally block zeroes and
				// frees that memory even if the conversion throws.
				pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
				return Marshal.PtrToStringUni(pointer);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(pointer);
			}
		}

		/// <summary>
		/// Compress the specified uncompressed byte array.
		/// </summary>
		/// <param name="uncompressed">The uncompressed byte array.</param>
		/// <returns>Compressed byte array</returns>
		private static byte[] Compress(byte[] uncompressed)
		{
			var bytes = uncompressed;
			byte[] compressed;
			using (var memoryStream = new MemoryStream())
			{
				using (var deflate = new DeflateStream(
					memoryStream,
					CompressionMode.Compress))
				{
					deflate.Write(bytes, 0, bytes.Length);
				}
				// The array is read only after the DeflateStream is disposed, because disposal
				// writes the final compressed block. Reading it earlier would give a truncated
				// stream.
				compressed = memoryStream.ToArray();
			}
			return compressed;
		}

		/// <summary>
		/// Decompress the specified byte array.
		/// </summary>
		/// <param name="compressedBytes">The compressed bytes.</param>
		/// <returns>Decompressed byte array</returns>
		private static byte[] Decompress(byte[] compressedBytes)
		{
			byte[] decompressedBytes;
			using (var outStream = new MemoryStream())
			{
				using (var inMemoryStream = new MemoryStream(compressedBytes))
				using (var bigStreamInMemory = new DeflateStream(
					inMemoryStream,
					CompressionMode.Decompress))
				{
					bigStreamInMemory.CopyTo(outStream);
				}
				decompressedBytes = outStream.ToArray();
			}
			return decompressedBytes;
		}

		/// <summary>
		/// Symmetrics the encrypt.
		/// </summary>
		/// <param name="valueBytes">The value bytes.</param>
		/// <returns>Encypted file</returns>
		private static byte[] SymmetricEncrypt(byte[] valueBytes)
		{
			// Encrypt and decrypt must build the key, the IV and the default algorithm the same
			// way, one ASCII byte per character, or decryption fails on the final block.
			var initVectorBytes = Encoding.ASCII.GetBytes(InitaliseVector);
			var symKeyBytes = Encoding.ASCII.GetBytes(SymmetricKey);
			var symAlgo = SymmetricAlgorithm.Create();
			var outStream = new MemoryStream();

			using (var encryptStream = new CryptoStream(
				outStream,
				symAlgo.CreateEncryptor(symKeyBytes, initVectorBytes),
				CryptoStreamMode.Write))
			{
				encryptStream.Write(valueBytes, 0, valueBytes.Length);
				// Closing the CryptoStream writes the final padded block into outStream before
				// ToArray reads it. MemoryStream.ToArray still works after the stream is closed.
				encryptStream.Close();
			}

			return outStream.ToArray();
		}

		/// <summary>
		/// Symmetrics the decrypt.
		/// </summary>
		/// <param name="valueBytes">The value bytes.</param>
		/// <returns>Decypted file</returns>
		private static byte[] SymmetricDecrypt(byte[] valueBytes)
		{
			// Mirrors SymmetricEncrypt exactly; any change to the key, IV or algorithm must be
			// made in both methods.
			var initVectorBytes = Encoding.ASCII.GetBytes(InitaliseVector);
			var symKeyBytes = Encoding.ASCII.GetBytes(SymmetricKey);
			var symAlgo = SymmetricAlgorithm.Create();
			var outStream = new MemoryStream();

			using (var decryptStream = new CryptoStream(
				outStream,
				symAlgo.CreateDecryptor(symKeyBytes, initVectorBytes),
				CryptoStreamMode.Write))
			{
				decryptStream.Write(valueBytes, 0, valueBytes.Length);
				decryptStream.Close();
			}

			return outStream.ToArray();
		}
	}
}
