/*
 * Reads a packed resource stream and returns its payload bytes. Decode skips three header bytes,
 * then reads one option byte and inverts it. Flag 2 means the rest is DES-decrypted with an 8-byte
 * IV and an 8-byte key read from the stream. Flag 8 means the data is then inflated with Deflate,
 * and with neither flag the remaining bytes are returned as read. Decrypted and inflated data pass
 * through two static MemoryStreams shared by all calls, and DecodeLocked holds syncRoot around
 * Decode for that reason.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO.Compression;
using System.Security.Cryptography;

namespace ResourceProtection
{
	internal class ResourceDecoder
	{
		private static readonly object syncRoot;

		private static readonly int decryptBufferCapacity;

		private static readonly int inflateBufferCapacity;

		private static readonly System.IO.MemoryStream decryptBuffer;

		private static readonly System.IO.MemoryStream inflateBuffer;

		private static readonly byte defaultSeed;

		static ResourceDecoder ()
		{
			decryptBuffer = null;
			inflateBuffer = null;
			decryptBufferCapacity = int.MaxValue;
			inflateBufferCapacity = int.MinValue;
			decryptBuffer = new System.IO.MemoryStream (0);
			inflateBuffer = new System.IO.MemoryStream (0);
			syncRoot = new object ();
		}

		private static string GetAssemblyShortName (System.Reflection.Assembly assembly)
		{
			var s = assembly.FullName;
			int i = s.IndexOf (',');
			if (i >= 0) {
				s = s.Substring (0, i);
			}
			return s;
		}

		/// <summary>
		/// Takes the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns
		/// them as 8 bytes. The bytes are reversed from BitConverter's order so they read as
		/// written on little-endian machines. A "null" token, a missing entry or any parse error
		/// gives null.
		/// </summary>
		private static byte[] GetPublicKeyToken (System.Reflection.Assembly assembly)
		{
			try {
				var assemblyFullName = assembly.FullName;
				int index = assemblyFullName.IndexOf ("PublicKeyToken=");
				if (index < 0) {
					index = assemblyFullName.IndexOf ("publickeytoken=");
				}
				if (index < 0) {
					return null;
				}
				index += 15;
				if (assemblyFullName [index] == 'n' || assemblyFullName [index] == 'N') {
					return null;
				}
				string publicKeyToken = assemblyFullName.Substring (index, 16);
				long lToken = long.Parse (publicKeyToken, System.Globalization.NumberStyles.HexNumber);
				byte[] token = BitConverter.GetBytes (lToken);
				Array.Reverse (token);
				return token;
			} catch {
			}
			return null;
		}

		internal static byte[] DecodeLocked (System.IO.Stream input)
		{
			byte[] result;

			lock (syncRoot) {
				result = Decode (97, input);
			}

			return result;
		}

		/// <summary>
		/// On any exception from the locked decode, Decode runs again without the lock on the same
		/// stream, continuing from wherever the failed attempt left its position.
		/// </summary>
		internal static byte[] DecodeWithFallback (long seed, System.IO.Stream input)
		{
			try {
				return DecodeLocked (input);
			} catch {
				return Decode (97, input);
			}
		}

		internal static byte[] Decode (long seed, object source)
		{
			var originalStream = source as System.IO.Stream;

			var finalStream = originalStream;
			System.IO.MemoryStream resultStream = null;

			// Skips the first three header bytes.
			for (int i = 1; i < 4; i++) {
				int b1 = originalStream.ReadByte ();
			}

			// The option byte is stored inverted. A stored 0xF5 inverts to flags 2 and 8, so the
			// data is decrypted and then inflated; a stored 0xFF sets neither.
			ushort options = (ushort)originalStream.ReadByte ();
			options = (ushort)~options;

			if ((options & 2) != 0) {
				var des = new DESCryptoServiceProvider ();

				var iv = new byte[8];
				var bytesReadIv = originalStream.Read (iv, 0, 8);
				des.IV = iv;

				var key = new byte[8];
				var bytesReadKey = originalStream.Read (key, 0, 8);
				bool isKeyMissing = true;
				foreach (byte b in key) {
					if (b != 0) {
						isKeyMissing = false;
						break;
					}
				}
				// An all-zero key in the stream means the executing assembly's public key token is
				// used instead, and its 8 bytes match the DES key size.
				if (isKeyMissing) {
					key = GetPublicKeyToken (Assembly.GetExecutingAssembly ());
				}
				des.Key = key;


				if (decryptBuffer == null) {
					if (decryptBufferCapacity == int.MaxValue) {
						decryptBuffer.Capacity = (int)originalStream.Length;
					} else {
						decryptBuffer.Capacity = decryptBufferCapacity;
					}
				}
				decryptBuffer.Position = 0;

				var cryptoTranformer = des.CreateDecryptor ();
				int inputBlockSize = cryptoTranformer.InputBlockSize;
				int outputBlockSize = cryptoTranformer.OutputBlockSize;
				byte[] outputBuffer = new byte[cryptoTranformer.OutputBlockSize];
				byte[] inputBuffer = new byte[cryptoTranformer.InputBlockSize];
				int lenStart = (int)originalStream.Position;

				// Full blocks go through TransformBlock while more than one block's worth remains.
				// The last block, full or short, therefore always reaches TransformFinalBlock,
				// which removes the padding. Example: with 8-byte blocks and 24 bytes left, two
				// blocks stream through and the final 8 bytes finish it.
				while (lenStart + inputBlockSize < originalStream.Length) {
					int bytesRead = originalStream.Read (inputBuffer, 0, inputBlockSize);
					int blockSize = cryptoTranformer.TransformBlock (inputBuffer, 0, inputBlockSize, outputBuffer, 0);
					decryptBuffer.Write (outputBuffer, 0, blockSize);

					lenStart += inputBlockSize;
				}
				var bytesReadInputBuffer = originalStream.Read (inputBuffer, 0, (int)(originalStream.Length - lenStart));
				var outputBuffer2 = cryptoTranformer.TransformFinalBlock (inputBuffer, 0, (int)(originalStream.Length - lenStart));
				decryptBuffer.Write (outputBuffer2, 0, outputBuffer2.Length);
				// The decrypted bytes, rewound to the start, become the input for the inflate
				// step.
				finalStream = decryptBuffer;
				finalStream.Position = 0;
				resultStream = decryptBuffer;
			}

			if ((options & 8) != 0) {
				if (inflateBuffer == null) {
					if (inflateBufferCapacity == int.MinValue) {
						inflateBuffer.Capacity = (int)finalStream.Length * 2;
					} else {
						inflateBuffer.Capacity = inflateBufferCapacity;
					}
				}
				inflateBuffer.Position = 0;

				// Inflates from finalStream, which is the decrypted buffer when flag 2 was set and
				// the original stream otherwise.
				var decompressionStream = new System.IO.Compression.DeflateStream (finalStream, System.IO.Compression.CompressionMode.Decompress);

				var bufferSize = 1000;
				var buffer = new byte[bufferSize];
				int bytesRead;
				// Reads 1000-byte chunks and stops after the first read that returns fewer bytes.
				do {
					bytesRead = decompressionStream.Read (buffer, 0, bufferSize);
					if (bytesRead > 0) {
						inflateBuffer.Write (buffer, 0, bytesRead);
					}
				} while (bytesRead >= bufferSize);
				resultStream = inflateBuffer;
			}

			// The buffer written last is returned. With neither flag set, the bytes from the
			// current position to the end are returned.
			if (resultStream != null) {
				return resultStream.ToArray ();
			} else {
				var rawDataBuffer = new byte[originalStream.Length - originalStream.Position];
				var bytesRead = originalStream.Read (rawDataBuffer, 0, rawDataBuffer.Length);
				return rawDataBuffer;
			}
		}
	}
}
