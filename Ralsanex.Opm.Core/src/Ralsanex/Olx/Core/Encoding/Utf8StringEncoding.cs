/*
 * Converts between strings and an escaped text form of their UTF-8 bytes. ToString writes the text
 * as UTF-8 and reads it back through this encoding's GetChars, which turns bytes 0 and 7 through
 * 13 and the backslash into two-character escapes and turns bytes above 0x7F into \xNN. FromString
 * runs GetBytes to undo the escapes and then decodes the bytes as UTF-8. The count methods call
 * the same workers with a null buffer, so counting and converting agree, and each byte maps on its
 * own with no state carried between calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ralsanex.Olx.Core.Encoding
{
    /// <summary>
    ///  Encoding that represents control characters and non-ASCII bytes as backslash escape sequences
    /// </summary>
	public class Utf8StringEncoding : System.Text.Encoding
	{
        /// <summary>
        /// Decodes an escaped string back into the original string
        /// </summary>
        public static string FromString(string utf8String)
        {
            using (var strm = new MemoryStream())
            {
                // A null input is treated as empty, which gives an empty result.
                var data = new Utf8StringEncoding().GetBytes(utf8String ?? string.Empty);
                strm.Write(data, 0, data.Length);
                strm.Position = 0;
                using (var rdr = new StreamReader(strm, UTF8, false))
                    return rdr.ReadToEnd();
            }
        }

        /// <summary>
        /// Converts a string to its escaped form based on its UTF-8 bytes
        /// </summary>
        public static string ToString(string stringToConvert)
        {
            using (var strm = new MemoryStream())
            {
                // No byte order mark is written, so the output does not begin with escaped
                // preamble bytes. leaveOpen keeps strm usable after the writer is disposed and
                // flushed.
                using (var wrt = new StreamWriter(strm, new UTF8Encoding(false), 4096, true))
                    wrt.Write(stringToConvert);
                // Rewinds so that the reader starts at the first written byte.
                strm.Position = 0;
                using (var rdr = new StreamReader(strm, new Utf8StringEncoding(), false))
                    return rdr.ReadToEnd();
            }
        }
        ///<inheritdoc/>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            // Passing a null byte buffer makes GetBytes count the bytes without writing them.
            return GetBytes(chars, index, count, null, 0);
        }
        ///<inheritdoc/>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            int count = 0;
            int end = charIndex + charCount;
            while (charIndex < end)
            {
                char ch = chars[charIndex];

                if (ch == '\\')
                {
                    // A backslash must be followed by another character; a lone trailing backslash
                    // throws.
                    if (charIndex + 1 >= end)
                        throw new ArgumentException("Escaping not valid.");
                    var nextChar = chars[charIndex + 1];

                    if (nextChar == 'x')
                    {
                        // \x needs two hex digits after it, four characters in all. For example,
                        // \xc3 yields byte 0xC3, the digits are parsed in either letter case, and
                        // the index advances by four.
                        if (charIndex + 3 >= end)
                            throw new ArgumentException("Escaping with x not valid.");
                        string hexCode = new string(chars, charIndex + 2, 2);
                        if (bytes != null)
                            bytes[byteIndex++] = byte.Parse(hexCode, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        count++;
                        charIndex += 4;
                    }
                    else
                    {
                        byte nextByte;
                        // Mirrors the table in GetChars, so \n gives 10 and \0 gives 0.
                        switch (nextChar)
                        {
                            case '0':
                                nextByte = 0;
                                break;
                            case 'a':
                                nextByte = 7;
                                break;
                            case 'b':
                                nextByte = 8;
                                break;
                            case 'f':
                                nextByte = 12;
                                break;
                            case 'n':
                                nextByte = 10;
                                break;
                            case 'r':
                                nextByte = 13;
                                break;
                            case 't':
                                nextByte = 9;
                                break;
                            case 'v':
                                nextByte = 11;
                                break;
                            default:
                                // Any other escaped character stands for itself, so \\ yields 92;
                                // the cast keeps only the low eight bits of the character.
                                nextByte = (byte)nextChar;
                                break;
                        }
                        if (bytes != null)
                            bytes[byteIndex++] = nextByte;
                        count++;
                        charIndex += 2;
                    }
                }
                else
                {
                    // Unescaped characters are cast straight to a byte, one byte per character.
                    if (bytes != null)
                        bytes[byteIndex++] = (byte)ch;
                    count++;
                    charIndex++;
                }
            }
            return count;
        }
        ///<inheritdoc/>
        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            // A null char buffer makes GetChars count only.
            return GetChars(bytes, index, count, null, 0);
        }
        ///<inheritdoc/>
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            int count = 0;
            int end = byteIndex + byteCount;
            while (byteIndex < end)
            {
                byte b = bytes[byteIndex++];
                char? nextChar = null;
                switch (b)
                {
                    case 0:
                        nextChar = '0';
                        break;
                    case 7:
                        nextChar = 'a';
                        break;
                    case 8:
                        nextChar = 'b';
                        break;
                    case 12:
                        nextChar = 'f';
                        break;
                    case 10:
                        nextChar = 'n';
                        break;
                    case 13:
                        nextChar = 'r';
                        break;
                    case 9:
                        nextChar = 't';
                        break;
                    case 11:
                        nextChar = 'v';
                        break;
                    case 92:
                        nextChar = '\\';
                        break;
                    default:
                        // Each byte above 0x7F becomes four characters, so the UTF-8 pair C3 A9
                        // becomes \xc3\xa9 in lower case and adds eight to the count.
                        if (b > 0x7f)
                        {
                            if (chars != null)
                            {
                                string hexCode = b.ToString("x2", CultureInfo.InvariantCulture);
                                chars[charIndex] = '\\';
                                chars[charIndex + 1] = 'x';
                                chars[charIndex + 2] = hexCode[0];
                                chars[charIndex + 3] = hexCode[1];
                            }
                            charIndex += 4;
                            count += 4;
                        }
                        else
                        {
                            // Remaining bytes up to 0x7F, including control bytes not in the
                            // table, pass through as a single character.
                            if (chars != null)
                                chars[charIndex] = (char)b;
                            charIndex++;
                            count++;
                        }
                        break;
                }
                // Table bytes become a backslash plus a letter, so byte 10 becomes \n and adds two
                // to the count.
                if (nextChar != null)
                {
                    if (chars != null)
                    {
                        chars[charIndex] = '\\';
                        chars[charIndex + 1] = nextChar.Value;
                    }
                    charIndex += 2;
                    count += 2;
                }
            }
            return count;
        }

        ///<inheritdoc/>
        public override int GetMaxByteCount(int charCount)
        {
            // Each output byte consumes at least one input character, so the byte count never
            // exceeds charCount.
            return charCount;
        }

        ///<inheritdoc/>
        public override int GetMaxCharCount(int byteCount)
        {
            // The worst case is every byte above 0x7F, each written as four characters.
            return byteCount * 4;
        }
	}
}
