/*
 * Converts between ordinary strings and text that spells bytes out as printable ASCII with C-style
 * escapes, by acting as an Encoding whose chars are the escaped text and whose bytes are the raw
 * bytes. GetChars turns each byte into itself, into a two-char escape such as \n, or into \xhh
 * when above 0x7F, and GetBytes reverses that. ToString sends a string through UTF-8 and then
 * GetChars. FromString sends escaped text through GetBytes and reads the bytes back as UTF-8, so
 * FromString undoes ToString.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace Ralsanex.Olx.Core.Encoding
{
    public class Utf8StringEncoding : System.Text.Encoding
    {
        #region Methods

        /// <summary>
        /// Decodes escaped text to the string whose UTF-8 bytes it spells out; for example the text
        /// \xc3\xa9 becomes the bytes C3 A9 and then the single char é. A null input writes nothing
        /// and yields an empty string.
        /// </summary>
        public static string FromString(string utf8String)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The buffer is at least as long as the string, so the whole text reaches GetBytes
                // in one call, since GetBytes throws on an escape cut off at the end of its range.
                using (StreamWriter sw = new StreamWriter(ms, new Utf8StringEncoding(),
                                                          Math.Max(4096, utf8String == null ? 0 : utf8String.Length), true))
                {
                    sw.Write(utf8String);
                }
                // Rewinds so the reader starts at the first decoded byte; the writer was told to
                // leave the stream open for this.
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8, false))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Encodes a string as escaped ASCII; for example é followed by a newline gives the UTF-8
        /// bytes C3 A9 0A and then the ten chars \xc3\xa9\n.
        /// </summary>
        public static string ToString(string stringToConvert)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // UTF8Encoding(false) emits no preamble, so no byte-order-mark bytes end up
                // escaped in the result.
                using (StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false), 4096, true))
                {
                    sw.Write(stringToConvert);
                }
                ms.Position = 0;
                using (StreamReader sr = new StreamReader(ms, new Utf8StringEncoding(), false))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Counts bytes by running GetBytes with a null output array, which skips every write but
        /// advances the same way.
        /// </summary>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            return GetBytes(chars, index, count, null, 0);
        }

        /// <summary>
        /// Walks the chars once. A backslash starts an escape two chars long, or four for \xhh, and
        /// every other char yields one byte. Returns the byte count and, when bytes is not null,
        /// writes the bytes from byteIndex on.
        /// </summary>
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            int byteCount = 0;
            int endIndex = charIndex + charCount;
            while (charIndex < endIndex)
            {
                if (chars[charIndex] == '\\')
                {
                    // Need enough characters left for an escape.
                    if (charIndex + 1 >= endIndex) throw new ArgumentException("Escaping not valid.");

                    char escape = chars[charIndex + 1];
                    if (escape == 'x')
                    {
                        // There must be 2 characters after the \x escape.
                        if (charIndex + 3 >= endIndex) throw new ArgumentException("Escaping with x not valid.");

                        // The two chars after \x are read as hex; byte.Parse throws
                        // FormatException on non-hex digits, but only in the writing pass.
                        string hex = new string(chars, charIndex + 2, 2);
                        if (bytes != null)
                        {
                            bytes[byteIndex] = byte.Parse(hex, NumberStyles.HexNumber,
                                                          CultureInfo.InvariantCulture);
                            ++byteIndex;
                        }
                        ++byteCount;
                        // Skips the backslash, the x and both hex digits; \x41 yields the one byte
                        // 0x41.
                        charIndex += 4;
                    }
                    else
                    {
                        byte value;
                        switch (escape)
                        {
                            case '0':
                                value = 0x00;
                                break;
                            case 'a':
                                value = 0x07;
                                break;
                            case 'b':
                                value = 0x08;
                                break;
                            case 'f':
                                value = 0x0C;
                                break;
                            case 'n':
                                value = 0x0A;
                                break;
                            case 'r':
                                value = 0x0D;
                                break;
                            case 't':
                                value = 0x09;
                                break;
                            case 'v':
                                value = 0x0B;
                                break;
                            default:
                                // Any other escaped char stands for itself, so \\ gives 0x5C,
                                // matching what GetChars writes for a backslash byte.
                                value = (byte) escape;
                                break;
                        }
                        if (bytes != null)
                        {
                            bytes[byteIndex] = value;
                            ++byteIndex;
                        }
                        ++byteCount;
                        charIndex += 2;
                    }
                }
                else
                {
                    if (bytes != null)
                    {
                        // An unescaped char becomes one byte of its own code; text produced by
                        // GetChars holds only chars below 0x80.
                        bytes[byteIndex] = (byte) chars[charIndex];
                        ++byteIndex;
                    }
                    ++byteCount;
                    ++charIndex;
                }
            }
            return byteCount;
        }

        /// <summary>
        /// Counts chars by running GetChars with a null output array.
        /// </summary>
        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return GetChars(bytes, index, count, null, 0);
        }

        /// <summary>
        /// Maps each byte to one, two or four chars and returns the total; when chars is not null
        /// it receives them from charIndex on and needs room for the count GetCharCount gives.
        /// </summary>
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            int charCount = 0;
            int endIndex = byteIndex + byteCount;
            while (byteIndex < endIndex)
            {
                byte byteToEncode = bytes[byteIndex];

                char? escapedChar = null;
                // Control bytes with a C escape, and the backslash itself, become a backslash plus
                // one letter, so the output never holds a bare backslash that GetBytes would read
                // as an escape.
                switch (byteToEncode)
                {
                    case 0x00:
                        escapedChar = '0';
                        break;
                    case 0x07:
                        escapedChar = 'a';
                        break;
                    case 0x08:
                        escapedChar = 'b';
                        break;
                    case 0x0C:
                        escapedChar = 'f';
                        break;
                    case 0x0A:
                        escapedChar = 'n';
                        break;
                    case 0x0D:
                        escapedChar = 'r';
                        break;
                    case 0x09:
                        escapedChar = 't';
                        break;
                    case 0x0B:
                        escapedChar = 'v';
                        break;
                    case 0x5C:
                        escapedChar = '\\';
                        break;
                    default:
                        // Bytes 0x80 to 0xFF become \x with two lowercase hex digits, e.g. 0xE9
                        // gives \xe9; byte.Parse in GetBytes accepts either case.
                        if (byteToEncode > 0x7F)
                        {
                            // This character falls outside the ASCII range. Escape in hex.
                            string hex = byteToEncode.ToString("x2", CultureInfo.InvariantCulture);
                            if (chars != null)
                            {
                                chars[charIndex] = '\\';
                                chars[charIndex + 1] = 'x';
                                chars[charIndex + 2] = hex[0];
                                chars[charIndex + 3] = hex[1];
                            }
                            charIndex += 4;
                            charCount += 4;
                        }
                        else
                        {
                            // Remaining bytes below 0x80, including unlisted control bytes such as
                            // 0x01, are copied as the same char.
                            if (chars != null)
                            {
                                chars[charIndex] = (char) byteToEncode;
                            }
                            ++charIndex;
                            ++charCount;
                        }
                        break;
                }

                if (escapedChar != null)
                {
                    if (chars != null)
                    {
                        chars[charIndex] = '\\';
                        chars[charIndex + 1] = escapedChar.Value;
                    }
                    charIndex += 2;
                    charCount += 2;
                }

                ++byteIndex;
            }
            return charCount;
        }

        /// <summary>
        /// Each char yields at most one byte, since an escape of two or four chars makes only one
        /// byte.
        /// </summary>
        public override int GetMaxByteCount(int charCount)
        {
            return charCount;
        }

        public override int GetMaxCharCount(int byteCount)
        {
            // One byte can become four chars as \xhh; readers such as StreamReader size their char
            // buffers from this value.
            return byteCount*4;
        }
        #endregion
    }
}
