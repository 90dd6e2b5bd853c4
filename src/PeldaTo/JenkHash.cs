/*
 * Computes the Jenkins one-at-a-time hash of a string's UTF-8 or ASCII bytes and formats it as
 * hex. The constructor runs ComputeHash and then HashToHex, and stores the text, the encoding and
 * both results. The static methods work without an instance.
 */
using System.Text;

namespace PeldaTo
{
    public class JenkHash
    {
        public JenkHashInputEncoding encoding { get; set; }
        
        public string text { get; set; }
        
        public int HashInt { get; set; }
        
        /// <summary>
        /// Result of the JenkHash computation as an unsigned integer.
        /// </summary>
        public uint hashUint { get; set; }
        
        /// <summary>
        /// Result of the JenkHash computation as an hex string.
        /// </summary>
        public string hashHex { get; set; }

        public JenkHash (string text, JenkHashInputEncoding encoding)
		{
            this.encoding = encoding;
            this.text = text;
			this.hashUint = ComputeHash (text, encoding: encoding);
			this.hashHex = HashToHex (this.hashUint);
		}
        
		/// <summary>
		/// The string overload encodes into this single 1024-byte buffer, so the encoded text must
		/// fit in 1024 bytes or GetBytes throws.
		/// </summary>
		private static readonly byte[] s_byteArray = new byte [1024];

		/// <summary>
		/// Compute the JenkHash of the specified text.
		/// </summary>
		public static uint ComputeHash (string text, JenkHashInputEncoding encoding = JenkHashInputEncoding.UTF8)
		{
			int byteArrayLength;
			// Any encoding other than ASCII is treated as UTF-8.
			switch (encoding)
			{
				case JenkHashInputEncoding.UTF8:
					byteArrayLength = Encoding.UTF8.GetBytes (text, 0, text.Length, s_byteArray, 0);
					break;
				case JenkHashInputEncoding.ASCII:
					byteArrayLength = Encoding.ASCII.GetBytes (text, 0, text.Length, s_byteArray, 0);
					break;
				default:
					byteArrayLength = Encoding.UTF8.GetBytes (text, 0, text.Length, s_byteArray, 0);
					break;
			}
			
			// Only the first byteArrayLength bytes are hashed, so bytes left over in the buffer
			// from an earlier, longer text do not change the result.
			return ComputeHash (s_byteArray, byteArrayLength);
		}

		/// <summary>
		/// Compute the JenkHash of the specified byteArray.
		/// </summary>
		public static uint ComputeHash (byte[] byteArray, int byteArrayLength)
		{
			uint hash = 0;
			
			// Unsigned arithmetic wraps on overflow. For the single byte 97 the loop goes 97, then
			// 97 + (97 << 10) = 99425, then 99425 ^ 1553 = 98928.
			for (uint offset = 0; offset < byteArrayLength; ++offset)
			{
				hash += byteArray[offset];
				hash += (hash << 10);
				hash ^= (hash >> 6);
			}
			
			hash += (hash << 3);
			hash ^= (hash >> 11);
			hash += (hash << 15);

			return hash;
		}

		public static uint ComputeHash (byte[] byteArray)
		{
			return ComputeHash (byteArray, byteArray.Length);
		}

		public static string HashToHex (uint hash)
		{
			// Uppercase hex with no leading zeros, so 255 gives 0xFF.
			return "0x" + hash.ToString ("X");
		}
	}
}
