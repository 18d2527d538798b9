/*
 * Packs bytes into 5-bit groups, lowest bits first, and maps each group to one character of the
 * 32-character alphabet; decoding reads characters back in the same bit order, so the two methods
 * round-trip. Five bytes become eight characters, and one byte becomes two.
 */
using System.Text;
using System;

namespace VelreLia.Shared.Core
{
	   public sealed class Base32Encoding
	   {
			  private string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
		   public string ToBase32String(byte[] bytes)
		   {
				 StringBuilder sb = new StringBuilder();
				 byte index;
				 // hi minus 5 is how many bits of the current byte are already used, so hi is
				 // where the next group ends: past 8 the group spills into the next byte, and at
				 // exactly 8 it is the byte's top five bits.
				 int hi = 5;
				 int currentByte = 0;

				 while (currentByte < bytes.Length)
				 {
						if (hi > 8)
						{
							   index = (byte)(bytes[currentByte++] >> (hi - 5));
							   if (currentByte != bytes.Length)
									  index = (byte)(((byte)(bytes[currentByte] << (16 - hi)) >> 3) | index);

							   hi -= 3;
						}
						else if (hi == 8)
						{
							   index = (byte)(bytes[currentByte++] >> 3);
							   hi -= 3;
						}
						else
						{
							   index = (byte)((byte)(bytes[currentByte] << (8 - hi)) >> 3);
							   hi += 5;
						}

						sb.Append(ValidChars[index]);
				 }

				 return sb.ToString();
		   }

         /// <summary>
        /// Converts the input string to a byte[], assuming the input string is a base32 string.
        /// </summary>
        /// <param name="str">Input string.</param>
        /// <returns>Base32-decoded byte[].</returns>
		
		   public byte[] FromBase32String(string str)
		   {
				 // Only whole bytes are kept: three characters give 15 bits, so one byte, and the
				 // leftover bits are dropped.
				 int numBytes = str.Length * 5 / 8;
				 byte[] bytes = new Byte[numBytes];

				 // all UPPERCASE chars
				 str = str.ToUpper();

				 // Fewer than two characters hold no whole byte.
				 if (numBytes == 0)
						return bytes;

				 if (str.Length < 3)
				 {
						bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
						return bytes;
				 }

				 int buffer = ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5);

				 int next = 2;
				 int bitsLeft = 10;

				 for (int i = 0; i < bytes.Length; i++)
				 {
						bytes[i] = (byte)buffer;
						buffer >>= 8;
						bitsLeft -= 8;

						while (bitsLeft < 8 && next < str.Length)
						{
							   buffer |= ValidChars.IndexOf(str[next++]) << bitsLeft;
							   bitsLeft += 5;
						}
				 }

				 return bytes;
		   }
	}
}
