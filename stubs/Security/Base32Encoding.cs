// Stand-in for the Security library's Base32Encoding: RFC 4648 base32 (alphabet A-Z2-7, '=' padding on output;
// input may be lower case and lack padding).
using System;
using System.Text;

namespace Security
{
    /// <summary>
    /// Converts bytes to and from RFC 4648 base32 through a bit buffer, five bits per character;
    /// decoding drops a trailing partial byte instead of rejecting it.
    /// </summary>
    public static class Base32Encoding
    {
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string ToString(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            StringBuilder sb = new StringBuilder((input.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (byte b in input)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    sb.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            while (sb.Length % 8 != 0)
                sb.Append('=');
            return sb.ToString();
        }

        public static byte[] ToBytes(string input)
        {
            if (input == null)
                throw new ArgumentNullException("input");
            string text = input.Trim().TrimEnd('=');
            byte[] output = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in text)
            {
                int value = Alphabet.IndexOf(char.ToUpperInvariant(c));
                if (value < 0)
                    throw new ArgumentException("Not a base32 character: '" + c + "'", "input");
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    output[index++] = (byte)(buffer >> bits);
                }
            }
            return output;
        }
    }
}
