namespace Orthogonal.TagCommon
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>General utility functions.</summary>
    public static class Utils
    {
        /// <summary>Whether the input object is null or DBNull.Value or a zero length array or an empty string.</summary>
        /// <param name="o">The object to check.</param>
        /// <returns>True if the object is empty, false otherwise.</returns>
        public static bool IsEmpty(object o)
        {
            if (o == null || o == DBNull.Value) return true;
            if (o.GetType().IsArray)
            {
                Array a = (Array) o;
                if (a.Length == 0) return true;
            }

            // Strings are checked after arrays; a non-empty array falls through to these checks
            // and then returns false.
            if (o is string)
            {
                string s = (string) o;
                if (s.Length == 0) return true;
            }

            // A boxed DateTime counts as empty when it equals DateTime.MinValue, the value
            // Parse8601 returns on failure.
            if (o is DateTime && (DateTime) o == DateTime.MinValue) return true;
            return false;
        }

        /// <summary>Whether the input object is not null, not DBNull.Value, not a zero length array, and not an empty string.</summary>
        /// <param name="o">The object to check.</param>
        /// <returns></returns>
        public static bool IsNotEmpty(object o)
        {
            return !IsEmpty(o);
        }

        /// <summary>Generate a string describing the typename of an input object. Blinds a lot of exceptions.</summary>
        /// <param name="obj">The object of interest.</param>
        /// <returns>String describing the object.</returns>
        public static string PrintObjType(object obj)
        {
            if (obj == null) return "(null)";
            if (obj.GetType().IsArray)
                return StringForm("{0}[{1}]", obj.GetType().GetElementType().Name, ((Array) obj).Length);
            // For non-arrays the output is the object's ToString() followed by its type name in
            // brackets, so a throwing ToString propagates.
            return StringForm("{0}[{1}]", obj.ToString(), obj.GetType().Name);
        }

        //-----

        /// <summary>Unstring an exception into a string array for multi-line output.</summary>
        /// <param name="ex">The exception of interest.</param>
        /// <returns>The string array components.</returns>
        public static string[] UnstringException(Exception ex)
        {
            ArrayList array = new ArrayList(16);
            InnerStackExpand(array, ex);
            return (string[]) array.ToArray(typeof (string));
        }

        /// <summary>Recursive helper for UnstringException.</summary>
        /// <param name="array">The ArrayList being accumulated.</param>
        /// <param name="ex">The exception being examined.</param>
        private static void InnerStackExpand(ArrayList array, Exception ex)
        {
            array.Add(StringForm("{0} {1}", ex.GetType().Name, ex.Message));
            if (ex.StackTrace != null)
            {
                // Splitting on both \r and \n leaves empty pieces between them, which the length
                // check below drops.
                string[] ele = ex.StackTrace.Split("\r\n".ToCharArray());
                for (int n = 0; n < ele.Length; ++n)
                    if (ele[n].Length > 0)
                        array.Add(StringForm("- {0}", ele[n].Trim()));
            }

            // Inner exceptions follow their outer one, each with its own trace lines.
            if (ex.InnerException != null) InnerStackExpand(array, ex.InnerException);
        }

        private static int excount;

        /// <summary>Unstring an exception into a list of summary strings, one per inner exception.</summary>
        /// <param name="ex">The exception of interest.</param>
        /// <returns>String array of messages.</returns>
        public static string[] UnstringExceptionMessages(Exception ex)
        {
            // The counter is static and reset here, so numbering starts at 1 per call but
            // concurrent calls would share it.
            excount = 0;
            List<string> list = new List<string>();
            InnerMessageExpand(list, ex);
            return list.ToArray();
        }

        /// <summary>Recursive helper for UnstringExceptionMessages.</summary>
        /// <param name="array">The list being accumulated.</param>
        /// <param name="ex">The exception being examined.</param>
        private static void InnerMessageExpand(List<string> array, Exception ex)
        {
            if (ex == null) return;
            // Messages are escaped so an embedded newline does not split one entry across lines.
            array.Add(StringForm("[{0}] {1}: {2}", ++excount, ex.GetType().Name, EscapeString(ex.Message)));
            InnerMessageExpand(array, ex.InnerException);
        }

        /// <summary>Return a concatenated string of nested exception summaries.</summary>
        /// <param name="ex">The exception of interest.</param>
        /// <param name="joiner">The string to join nested exceptions with.</param>
        /// <returns></returns>
        public static string ConcatExceptionMessages(Exception ex, string joiner)
        {
            string[] buff = UnstringExceptionMessages(ex);
            return ConcatStringArray(buff, joiner);
        }

        /// <summary>Expand a string to a certain maximum line length by inserting newlines at spaces.
        /// If any one line has an embedded newline, the existing ones are reset. If you break your
        /// line width, tough luck. There is no hyphenation, so tough luck if you have a really long word.</summary>
        /// <param name="message">The string to reformat.</param>
        /// <param name="wrapLength">The maximum line length to use.</param>
        /// <returns>The string with new newlines.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the message string is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the wrapLength is less than 16.</exception>
        public static string ExpandWrapString(string message, int wrapLength)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (wrapLength < 16) throw new ArgumentOutOfRangeException("wrapLength", wrapLength, "Minimum value is 16");
            StringBuilder sb = new StringBuilder();
            sb.Append(message);
            int len = 0;
            // The line length counts characters since the last newline; a space past wrapLength
            // becomes a newline. A word longer than the limit is never split, so lines can exceed
            // it.
            for (int i = 0; i < sb.Length; ++i)
            {
                if (sb[i] == '\n')
                {
                    len = 0;
                    continue;
                }

                ++len;
                // Only a space can break a line, so text with no spaces is returned unchanged.
                if (len > wrapLength && sb[i] == ' ')
                {
                    len = 0;
                    sb[i] = '\n';
                }
            }

            return sb.ToString();
        }

        /// <summary>Single reusable StringBuilder for ConcatStringArray.</summary>
        private static StringBuilder sb2;

        /// <summary>Concatenated the strings in the array into a string, nulls being turned into literal "(null)".</summary>
        /// <param name="strings">Array of strings, possibly null entries, maybe the string itself is null!</param>
        /// <param name="joiner">Optional string to join the separate elements with (e.g., ","). May be null.</param>
        /// <returns>The components, joined.</returns>
        public static string ConcatStringArray(string[] strings, string joiner)
        {
            // A null array gives null, while an empty array gives an empty string.
            if (strings == null) return null;
            // sb2 is a static shared builder, so concurrent calls would interleave text.
            if (sb2 == null) sb2 = new StringBuilder();
            sb2.Length = 0;
            for (int n = 0; n < strings.Length; ++n)
            {
                if (n > 0) sb2.Append(joiner);
                // A null entry becomes the literal "(null)"; a null joiner appends nothing.
                sb2.Append(strings[n] == null ? "(null)" : strings[n]);
            }

            return sb2.ToString();
        }

        //-----

        /// <summary>Single re-usable StringBuilder for escape strings and StringForm.</summary>
        private static StringBuilder sb3;

        /// <summary>Convert a string into a mailing-safe printable string by making newlines literal,
        /// and nonprinting characters and backslashes a specific hex format.</summary>
        /// <param name="s">The string to change.</param>
        /// <returns>The converted string.</returns>
        public static string EscapeString(string s)
        {
            if (s == null) return null;
            // The shared builder is sized only on first use; later calls reset its length and let
            // it grow.
            if (sb3 == null) sb3 = new StringBuilder(2*s.Length + 10);
            // sb3 is shared with UnescapeString and HashDataRow, so these methods must not call
            // each other while building, and are not safe to call from several threads.
            sb3.Length = 0;
            for (int n = 0; n < s.Length; ++n)
            {
                char c = s[n];
                int icode = c;
                if (icode >= 256)
                {
                    sb3.AppendFormat("\\u{0,4:x4}", icode);
                }
                else if (icode < 32 || icode >= 128 || c == '\\')
                {
                    switch (icode)
                    {
                        case 0:
                            sb3.AppendFormat("\\0");
                            break;
                        case '\t':
                            sb3.AppendFormat("\\t");
                            break;
                        case '\b':
                            sb3.AppendFormat("\\b");
                            break;
                        case '\v':
                            sb3.AppendFormat("\\v");
                            break;
                        case '\f':
                            sb3.AppendFormat("\\f");
                            break;
                        case '\r':
                            sb3.AppendFormat("\\r");
                            break;
                        case '\n':
                            sb3.AppendFormat("\\n");
                            break;
                        case '\a':
                            sb3.AppendFormat("\\a");
                            break;
                        default:
                            sb3.AppendFormat("\\x{0,2:x2}", icode);
                            break;
                    }
                }
                else
                    sb3.Append(c);
            }

            return sb3.ToString();
        }

        /// <summary>Convert a mailing-safe printable string into a raw string.</summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The converted string.</returns>
        public static string UnescapeString(string s)
        {
            if (s == null) return null;
            if (sb3 == null) sb3 = new StringBuilder(1024);
            sb3.Length = 0;
            sb3.Append(s);
            // These replacements run in a fixed order over the whole buffer, one at a time, so
            // each works on the output of the previous ones.
            sb3.Replace(@"\0", "\0");
            sb3.Replace(@"\t", "\t");
            sb3.Replace(@"\b", "\b");
            sb3.Replace(@"\v", "\v");
            sb3.Replace(@"\f", "\f");
            sb3.Replace(@"\r", "\r");
            sb3.Replace(@"\n", "\n");
            sb3.Replace(@"\a", "\a");
            MatchCollection mc = Regex.Matches(sb3.ToString(), @"\\(x[0-9a-fA-F]{2}|u[0-9a-fA-F]{4})");
            if (mc.Count > 0)
            {
                for (int n = mc.Count - 1; n >= 0; --n)
                {
                    Match m = mc[n];
                    int u = -1;
                    if (m.Value.Length == 4 && m.Value[1] == 'x')
                        u = int.Parse(m.Value.Substring(2, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
                    if (m.Value.Length == 6 && m.Value[1] == 'u')
                        u = int.Parse(m.Value.Substring(2, 4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo);
                    // Decoded last to first in place, so a backslash that one escape gives back
                    // never joins the text after it into another escape.
                    sb3.Remove(m.Index, m.Length).Insert(m.Index, (char) u);
                }
            }

            return sb3.ToString();
        }

        /// <summary>Whether the string contains any characters beyond 8 bits.</summary>
        /// <param name="s">The string to check.</param>
        /// <returns></returns>
        public static bool IsNonAsciiString(string s)
        {
            // Throws on a null string. Only chars above 255 count, so Latin-1 text returns false.
            for (int n = 0; n < s.Length; ++n)
                if (s[n] > 255)
                    return true;
            return false;
        }

        /// <summary>Whether the string is has a newline in it or not.</summary>
        /// <param name="s">The string to check.</param>
        /// <returns></returns>
        public static bool IsMultilineString(string s)
        {
            return s.IndexOf('\n') >= 0 || s.IndexOf('\r') >= 0;
        }

        /// <summary>Whether the string is all-numeric or not.</summary>
        /// <param name="s">The string to check.</param>
        /// <returns></returns>
        public static bool IsNumericString(string s)
        {
            if (s == null) return false;
            // \d also matches non-ASCII digits, which ParseInt can reject.
            return Regex.Match(s, @"^\d+$").Success;
        }

        /// <summary>Convert the input into a truncated string to a max length (or null) safely.
        /// If the string is truncated, it will have the string length prepended in angle brackets and a "+" appended to denote
        /// it was too long. Strings are first changed using EscapeString().</summary>
        /// <param name="s">The string to check.</param>
        /// <param name="maxlen">The max length before truncation.</param>
        /// <returns></returns>
        public static string SafeTruncString(string s, int maxlen)
        {
            if (s == null) return "(null)";
            if (s.Length > maxlen)
                return StringForm("<{0}>{1}+", s.Length, EscapeString(s.Substring(0, maxlen)));
            return EscapeString(s);
        }

        /// <summary>Fill the input area with a ZEro marker of length.</summary>
        /// <param name="buff">The byte array.</param>
        /// <param name="offset">Offset into the array.</param>
        /// <param name="length">Length to zero.</param>
        public static void ZeroBuff(byte[] buff, int offset, int length)
        {
            FillBuff(buff, offset, length, 0);
        }

        /// <summary>Fill the input area with a 0xff FF marker of length. Note the name is not descriptive enough,
        /// as this can be used to fill the buffer with anything.</summary>
        /// <param name="buff">The byte array.</param>
        /// <param name="offset">Offset into the array.</param>
        /// <param name="length">Length to fill.</param>
        public static void FillBuff(byte[] buff, int offset, int length, byte filler)
        {
            // A length of -1 fills to the end of the buffer.
            if (length == -1) length = buff.Length - offset;
            for (int n = 0; n < length; ++n)
                buff[offset + n] = filler;
        }

        /// <summary>Verify that the input area in the buffer is actually all created equal. Mostly used
        /// for testing, say to make sure an area is zeroed out.</summary>
        /// <param name="buff">Buffer to inspect.</param>
        /// <param name="offset">Offset to check at.</param>
        /// <param name="length">Length to check. If length is -1, will check to the end of the buffer.</param>
        /// <returns></returns>
        public static bool IsBufferFilled(byte[] buff, int offset, int length)
        {
            if (length == -1) length = buff.Length - offset;
            // Every byte is compared with the first, so a length of 0 or 1 returns true.
            for (int n = 1; n < length; ++n)
                if (buff[offset + n] != buff[offset])
                    return false;
            return true;
        }

        /// <summary>Concatenate a bunch of ints into a string joined by a delimiter.</summary>
        /// <param name="ints">The array of ints.</param>
        /// <param name="delimiter">The delimiter to separate them (e.g., ", ").</param>
        /// <returns></returns>
        public static string IntArrayToString(int[] ints, string delimiter)
        {
            if (ints == null) return null;
            string s = string.Empty;
            for (int n = 0; n < ints.Length; ++n)
            {
                if (n > 0) s += delimiter;
                s += NumStr(ints[n]);
            }

            return s;
        }

        /// <summary>Concatenate a bunch of decimals into a string joined by a delimiter.</summary>
        /// <param name="decimals">The array of decimals.</param>
        /// <param name="delimiter">The delimiter to separate them (e.g., ", ").</param>
        /// <returns></returns>
        public static string DecimalArrayToString(decimal[] decimals, string delimiter)
        {
            if (decimals == null) return null;
            string s = string.Empty;
            for (int n = 0; n < decimals.Length; ++n)
            {
                if (n > 0) s += delimiter;
                s += NumStr(decimals[n]);
            }

            return s;
        }

        /// <summary>Common "synchsafe" extractor for MP3 tags and NSF headers, this Big-endian encoded
        /// integer is produced into an int. See the Sizer8 class for more details on this format.</summary>
        /// <param name="buff">The buffer to use.</param>
        /// <param name="offset">The offset to start at.</param>
        /// <param name="length">The length of the array to produce from.</param>
        /// <returns>The sizeof the element at hand.</returns>
        public static int SizeFromSynchSafe(byte[] buff, int offset, int length)
        {
            int size = 0;
            // A negative length means the rest of the buffer from offset.
            if (length < 0) length = buff.Length - offset;
            for (int n = 0; n < length; ++n)
            {
                // m walks from the last byte backwards, so byte n from the end supplies bits 7n
                // and up; more than 4 bytes shift beyond 28 bits of an int.
                int m = offset + length - 1 - n;
                // Each byte carries 7 bits, last byte lowest: bytes 01 7F at length 2 give
                // (0x01<<7)|0x7F = 255. A byte above 0x7F is OR-ed in unmasked and spills into the
                // next group's bits.
                size |= buff[m] << 7*n;
            }

            return size;
        }

        /// <summary>Fill in a synchsafe integer from the input. See the Sizer8 class for details.</summary>
        /// <param name="size">The size to use. it should <i>always</i> be less than what fits in the space provided!</param>
        /// <param name="buff">The buffer to fill in.</param>
        /// <param name="offset">The offset to start the fill after.</param>
        /// <param name="length">The max size of the number to fill in.</param>
        /// <returns></returns>
        public static void SizeToSyncSafe(int size, byte[] buff, int offset, int length)
        {
            // The last byte written gets the lowest 7 bits, matching SizeFromSynchSafe.
            for (int n = 0; n < length; ++n)
            {
                int m = offset + length - 1 - n;
                // Only the low 7 bits of each group are kept, so a size needing more than 7*length
                // bits loses its top bits. 255 in 2 bytes gives 0x01 0x7F.
                buff[m] = (byte) ((size >> 7*n) & 0x7f);
            }
        }

        /// <summary>Write down a BigEndian integer into the byte array. TagLib likes little-endian values,
        /// but FLAC and others use big-endian. This converts the input values into the second form.</summary>
        /// <param name="i">The integer to convert and write.</param>
        /// <param name="buff">The buffer to write into.</param>
        /// <param name="offset">The offset to start the 4-byte write at.</param>
        public static void Int32ToBigBytes(Int32 i, byte[] buff, int offset)
        {
            byte[] ba = BitConverter.GetBytes(i);
            // BitConverter uses machine order, so the bytes are reversed only on little-endian
            // hosts to store most significant first.
            if (BitConverter.IsLittleEndian) Array.Reverse(ba);
            Buffer.BlockCopy(ba, 0, buff, offset, ba.Length);
        }

        /// <summary>Convert a BigEndian integer already present in the buffer into an Int32. TagLib likes little-endian values,
        /// but FLAC and others use big-endian. This converts the input values into the first form.</summary>
        /// <param name="buff">The buffer to read from.</param>
        /// <param name="offset">The offset to start the 4-byte read at.</param>
        /// <returns>The integer from the big-endian buffer.</returns>
        public static int BigBytesToInt32(byte[] buff, int offset)
        {
            if (BitConverter.IsLittleEndian)
            {
                // The 4 bytes are copied before reversing, so the caller's buffer is left
                // unchanged.
                byte[] ba = new byte[4];
                Buffer.BlockCopy(buff, offset, ba, 0, ba.Length);
                Array.Reverse(ba);
                return BitConverter.ToInt32(ba, 0);
            }

            return BitConverter.ToInt32(buff, offset);
        }

        /// <summary>Convert a BigEndian integer already present in the buffer into an Int32. Assume the data used is really only 3 bytes.</summary>
        /// <param name="buff">The buffer to read from.</param>
        /// <param name="offset">The offset to start the 4-byte read at.</param>
        /// <returns>The integer from the big-endian buffer.</returns>
        public static int BigBytes3ToInt32(byte[] buff, int offset)
        {
            byte[] ba = new byte[4];
            // The 3 bytes go into the low positions of a big-endian 4-byte word whose top byte is
            // zero, so the result is never negative.
            Buffer.BlockCopy(buff, offset, ba, 1, 3);
            if (BitConverter.IsLittleEndian) Array.Reverse(ba);
            return BitConverter.ToInt32(ba, 0);
        }

        /// <summary>Write down a BigEndian integer into the byte array. TagLib likes little-endian values,
        /// but FLAC and others use big-endian. This converts the input values into the second form.</summary>
        /// <param name="val">The value to write.</param>
        /// <param name="buffer">The buffer to write into.</param>
        /// <param name="offset">The offset to start at..</param>
        public static void Int32ToBigBytes3(int val, byte[] buffer, int offset)
        {
            byte[] ba = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) Array.Reverse(ba);
            // The bytes are now big-endian; skipping the first drops the top byte, so only the low
            // 24 bits are written.
            Buffer.BlockCopy(ba, 1, buffer, offset, 3);
        }

        /// <summary>Convert an array of bytes up to 8 in length into a big-endian value.</summary>
        /// <param name="buffer">The buffer to read from.</param>
        /// <param name="offset">The offset to start the read.</param>
        /// <param name="length">The number of bytes to read (max is 8).</param>
        /// <returns></returns>
        public static long BigBytesToLong(byte[] buffer, int offset, int length)
        {
            long r = 0;
            if (length < 0) length = buffer.Length - offset;
            // More than 8 bytes would shift past 64 bits, so such lengths throw.
            if (length > 8) throw new ArgumentOutOfRangeException("length");
            for (int n = 0; n < length; ++n)
            {
                // The first byte is the most significant: 01 02 with length 2 gives 0x0102 = 258.
                // Eight bytes with the top bit set yield a negative long.
                int m = (length - n - 1)*8;
                r += ((long) buffer[offset + n]) << m;
            }

            return r;
        }

        /// <summary>Format a string according to the passed arguments.</summary>
        /// <param name="format">The format specifier.</param>
        /// <param name="args">Array of arguments.</param>
        /// <returns></returns>
        public static string StringForm(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>Format a string according to the passed arguments.</summary>
        /// <param name="format">The format specifier.</param>
        /// <param name="args">Array of arguments.</param>
        /// <returns></returns>
        public static string StringFormInv(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>Convert an int in a locale-independent way.</summary>
        /// <param name="number">The number to use.</param>
        /// <returns></returns>
        public static string NumStr(int number)
        {
            return number.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>Convert an long integer in a locale-independent way.</summary>
        /// <param name="number">The number to use.</param>
        /// <returns></returns>
        public static string NumStr(long number)
        {
            return number.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>Convert a bool in a locale-independent way.</summary>
        /// <param name="b">The boolean to use.</param>
        /// <returns></returns>
        public static string BoolStr(bool b)
        {
            return b.ToString();
        }

        /// <summary>Convert a decimal in a locale-independent way.</summary>
        /// <param name="number">The number to use.</param>
        /// <returns></returns>
        public static string NumStr(decimal number)
        {
            return number.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>Parse an int assuming it was written using the invariant culture.</summary>
        /// <param name="s">The string to inspect. DOES NOT CHECK FOR NULL ITSELF.</param>
        /// <returns></returns>
        public static int ParseInt(string s)
        {
            return int.Parse(s, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>Parse a decimal assuming it was written using the invariant culture.</summary>
        /// <param name="s">The string to inspect. DOES NOT CHECK FOR NULL ITSELF.</param>
        /// <returns></returns>
        public static decimal ParseDecimal(string s)
        {
            return decimal.Parse(s, NumberFormatInfo.InvariantInfo);
        }

        /// <summary>Whether the string represents a "reasonable" year. Arbitrarily 1900 until Now.Year+10.
        /// Handles nulls correctly.</summary>
        /// <param name="s">The string to inspect.</param>
        /// <returns></returns>
        public static bool IsReasonableYear(string s)
        {
            int yr;
            if (!IsNumericString(s) || !int.TryParse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out yr)) return false;
            // The upper bound moves with the clock, so the same string can pass later that fails
            // now.
            return yr >= 1900 && yr <= DateTime.Now.Year + 10;
        }

        /// <summary>Parse a subset of ISO-8601 time strings. Must be in local time. The only formats supported are
        /// "0000-01-01T00:00:00" through "9999-12-31T23:59:59", but all these forms work:
        /// "2006", "2006-10", "2006-10-09", "2006-09-09T10", "2006-09-09T10:37", "2006-09-09T10:37:39".</summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>The time, or DateTime.MinValue if there was a problem parsing.</returns>
        public static DateTime Parse8601(string s)
        {
            // Shorter forms are padded from the template, so "2006-10" becomes
            // "2006-10-01T00:00:00". Inputs shorter than 4 or longer than the template fail at
            // once.
            if (s == null || s.Length < 4 || s.Length > "0000-01-01T00:00:00".Length) return DateTime.MinValue;
            if (s.Length < "0000-01-01T00:00:00".Length) s += "0000-01-01T00:00:00".Substring(s.Length);
            try
            {
                // The "s" pattern is the sortable yyyy-MM-ddTHH:mm:ss form and yields a DateTime
                // of unspecified kind.
                return DateTime.ParseExact(s, "s", DateTimeFormatInfo.InvariantInfo);
            }
            catch (FormatException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>Convert a DateTime to a string without timezone. There are two forms, depending on whether the time
        /// has a time of day or just the date only.</summary>
        /// <param name="time">The time representation to convert.</param>
        /// <returns></returns>
        public static string To8601(DateTime time)
        {
            string s = time.ToString("s");
            int cut = s.Length;
            // Zero trailing parts are cut: "2006-10-09T00:00:00" gives "2006-10-09", "…T10:00:00"
            // gives "…T10", "…T10:37:00" gives "…T10:37".
            if (s.EndsWith("00:00:00"))
                cut -= 9;
            else if (s.EndsWith(":00:00"))
                cut -= 6;
            else if (s.EndsWith(":00")) cut -= 3;
            return s.Substring(0, cut);
        }

        /// <summary>Convert a buffer into an 8-bit ASCII string ("Default") like Windows-1252.</summary>
        /// <param name="buffer">Buffer to use.</param>
        /// <param name="index">The index to start at.</param>
        /// <param name="count">The number of bytes to convert. -1 means to the end of the buffer.</param>
        /// <returns></returns>
        public static string StringFromBytes(byte[] buffer, int index, int count)
        {
            // A negative count means the rest of the buffer; Encoding.Default is the system ANSI
            // code page, so results depend on the machine.
            int len = count >= 0 ? count : buffer.Length - index;
            return Encoding.Default.GetString(buffer, index, len);
        }

        private static UnicodeEncoding uenc;
        private static UnicodeEncoding uencbe;

        /// <summary>Convert bytes into a Unicode String, use both BOMs to change endian if necessary.</summary>
        /// <param name="buffer">The buffer to read bytes from.</param>
        /// <param name="offset">The index to start reading at.</param>
        /// <param name="length">Number of bytes to convert, or -1 for the rest of the array.</param>
        /// <returns></returns>
        public static string UnicodeStringFromBytes(byte[] buffer, int offset, int length)
        {
            int size = length < 0 ? buffer.Length - offset : length;
            // An empty span returns before the preamble check, which would otherwise read two
            // bytes past it.
            if (size == 0) return string.Empty;
            // UTF-16 needs whole 2-byte units, so an odd size is rejected before any bytes are
            // read.
            if (size%2 != 0) throw new ArgumentException(StringForm("UnicodeStringFromBytes length {0} must be an even value", size));

            string retvalue = null;
            byte[] preamble = GetUEnc().GetPreamble();
            byte[] preambleBE = GetUEncBE().GetPreamble();
            // A leading FF FE or FE FF pair selects the byte order and the two preamble bytes are
            // skipped; without either, little-endian is assumed and all bytes are decoded.
            if (buffer[offset] == preamble[0] && buffer[offset + 1] == preamble[1])
                retvalue = GetUEnc().GetString(buffer, offset + 2, size - 2);
            if (buffer[offset] == preambleBE[0] && buffer[offset + 1] == preambleBE[1])
                retvalue = GetUEncBE().GetString(buffer, offset + 2, size - 2);
            if (retvalue == null)
                retvalue = GetUEnc().GetString(buffer, offset, size);
            return retvalue;
        }

        /// <summary>Convert a buffer into a UTF-8 string.</summary>
        /// <param name="buffer">Buffer to use.</param>
        /// <param name="offset">The index to start at.</param>
        /// <param name="length">The number of bytes to convert. -1 means to the end of the buffer.</param>
        /// <returns></returns>
        public static string Utf8StringFromBytes(byte[] buffer, int offset, int length)
        {
            int size = length < 0 ? buffer.Length - offset : length;
            return Encoding.UTF8.GetString(buffer, offset, size);
        }
        
        /// <summary>Convert a null-terminated pair of strings in an 8-bit ASCII array to a pair of strings.</summary>
        /// <param name="buffer">The passed buffer.</param>
        /// <param name="offset">The beginning index.</param>
        /// <param name="length">Length of pair (including null marker). If -1 it's the remainder of the buffer.</param>
        /// <returns></returns>
        public static string[] StringPairFromBytes(byte[] buffer, int offset, int length)
        {
            string s = StringFromBytes(buffer, offset, length);
            // Splitting on nulls: "a\0b\0\0" gives more than two parts and only the first two are
            // kept; with no null the second is null.
            string[] ss = s.Split("\0".ToCharArray());
            if (ss.Length == 2) return ss;

            if (ss.Length > 2) return new string[] {ss[0], ss[1]};
            // With no null in the span the second string is null.
            return new string[] {ss[0], null};
        }

        /// <summary>Convert a Unicode null-terminated pair of strings start at an offset in a buffer. Handle endian
        /// correctly (attempt to anyway).</summary>
        /// <param name="buffer">Array to convert bytes from.</param>
        /// <param name="offset">Offset to start conversion at.</param>
        /// <param name="length">Length of pair (including null marker). If -1 it's the remainder of the buffer.</param>
        /// <returns></returns>
        public static string[] UnicodeStringPairFromBytes(byte[] buffer, int offset, int length)
        {
            if (length < 0) length = buffer.Length - offset;
            // An empty span gives null here, not a pair of strings.
            if (length == 0) return null;

            if (length%2 != 0) throw new ArgumentException(StringForm("UnicodeStringPairFromBytes length {0} must be an even value", length));
            int pos = -1;
            // Stepping by 2 keeps the search aligned to code units, so a zero high byte followed
            // by a zero low byte across two characters is not taken as the terminator.
            for (int n = 0; n < length; n += 2)
                if (buffer[offset + n] == 0 && buffer[offset + n + 1] == 0)
                {
                    pos = n;
                    break;
                }

            // Without a terminator the whole span is the first string and the second is null.
            if (pos == -1) return new string[] {UnicodeStringFromBytes(buffer, offset, length), null};
            string s = UnicodeStringFromBytes(buffer, offset, pos);
            // The second half starts after the 2-byte terminator; any later null and what follows
            // it are cut off.
            string t = UnicodeStringFromBytes(buffer, offset + pos + 2, length - pos - 2);
            // The second half is decoded on its own, so it may carry its own byte order mark.
            int termpos = t.IndexOf("\0");
            if (termpos >= 0) t = t.Substring(0, termpos);
            return new string[] {s, t};
        }

        /// <summary>Convert a UTF-8 null-terminated pair of strings start at an offset in a buffer.</summary>
        /// <param name="buffer">Array to convert bytes from.</param>
        /// <param name="offset">Offset to start conversion at.</param>
        /// <param name="length">Length of pair (including null marker). If -1 it's the remainder of the buffer.</param>
        /// <returns></returns>
        public static string[] Utf8StringPairFromBytes(byte[] buffer, int offset, int length)
        {
            if (length < 0) length = buffer.Length - offset;
            string s = Encoding.UTF8.GetString(buffer, offset, length);
            string[] ss = s.Split("\0".ToCharArray());
            if (ss.Length == 2) return ss;

            if (ss.Length > 2) return new string[] {ss[0], ss[1]};
            return new string[] {ss[0], null};
        }

        /// <summary>Convert a null-terminated byte array into an 8-bit ASCII string.
        /// The marker itself will be removed.</summary>
        /// <param name="buff">The array to use.</param>
        /// <param name="offset">The start offset of the string.</param>
        /// <param name="length">The length to use, or the search length for a null.</param>
        /// <returns></returns>
        public static string StringFromNullTerminatedBytes(byte[] buff, int offset, int length)
        {
            // FindNull returns an absolute index, so the length up to it is end - offset.
            int end = FindNull(buff, offset, length);
            if (end == -1)
                return StringFromBytes(buff, offset, length);
            return StringFromBytes(buff, offset, end - offset);
        }

        /// <summary>Convert a null-terminated byte array into a Unicode string.
        /// The marker itself will be removed.</summary>
        /// <param name="buffer">The array to use.</param>
        /// <param name="offset">The start offset of the string.</param>
        /// <param name="length">The length to use, or the search length for a null.</param>
        /// <returns></returns>
        public static string UnicodeStringFromNullTerminatedBytes(byte[] buffer, int offset, int length)
        {
            // If no terminator is found, the whole length goes to UnicodeStringFromBytes, which
            // throws when it is odd.
            int end = FindUnicodeNull(buffer, offset, length);
            if (end == -1)
                return UnicodeStringFromBytes(buffer, offset, length);
            return UnicodeStringFromBytes(buffer, offset, end - offset);
        }

        /// <summary>Convert a null-terminated byte array into a Utf8 string.
        /// The marker itself will be removed.</summary>
        /// <param name="buffer">The array to use.</param>
        /// <param name="offset">The start offset of the string.</param>
        /// <param name="length">The length to use, or the search length for a null.</param>
        /// <returns></returns>
        public static string Utf8StringFromNullTerminatedBytes(byte[] buffer, int offset, int length)
        {
            int end = FindUtf8Null(buffer, offset, length);
            if (end == -1)
                return Utf8StringFromBytes(buffer, offset, length);
            return Utf8StringFromBytes(buffer, offset, end - offset);
        }

        /// <summary>Find a zero byte (8-bit ASCII null) in an array from an offset and maximum length.
        /// The null is not changed or modified.</summary>
        /// <param name="buffer">The buffer array.</param>
        /// <param name="offset">The offset to start looking at.</param>
        /// <param name="length">The maximum length to search, or -1 to loook to the end of the array.</param>
        /// <returns>The offset of the location.</returns>
        public static int FindNull(byte[] buffer, int offset, int length)
        {
            // The result of Array.IndexOf is an absolute index into buffer, or -1.
            if (length < 0) length = buffer.Length - offset;
            return Array.IndexOf<byte>(buffer, 0, offset, length);
        }

        /// <summary>Find a unicode null character in a byte from a certain start location. Ignores trailing odd bytes.</summary>
        /// <param name="buffer">The array to examine.</param>
        /// <param name="offset">The beginning index.</param>
        /// <param name="length">The maximum length. If -1, look to the end of the array.</param>
        /// <returns>The byte index of the null character, or -1 if not found.</returns>
        public static int FindUnicodeNull(byte[] buffer, int offset, int length)
        {
            if (length < 0) length = buffer.Length - offset;
            // An odd trailing byte is dropped, so a lone final byte can never be half of a
            // terminator.
            if (length%2 == 1) length--;
            for (int n = 0; n < length; n += 2)
                if (buffer[offset + n] == 0 && buffer[offset + n + 1] == 0)
                    return offset + n;
            return -1;
        }

        /// <summary>Find the null in a UTF-8 buffer. This is currently the same as FindNull.</summary>
        /// <param name="buffer">The buffer to look at.</param>
        /// <param name="offset">The start offset to look at.</param>
        /// <param name="length">The maximum additional length to examine. If -1, look to the end of the array.</param>
        /// <returns></returns>
        public static int FindUtf8Null(byte[] buffer, int offset, int length)
        {
            return FindNull(buffer, offset, length);
        }

        /// <summary>Split a Unicode text pair into two seperate Unicode strings, dealing with the embedded Unicode null.</summary>
        /// <param name="buff">The byte buffer to use.</param>
        /// <param name="offset">The offset to begin looking at.</param>
        /// <param name="len">The maximum length to look at.</param>
        /// <returns>An array of two strings.</returns>
        public static string[] SplitUnicodeTextPair(byte[] buff, int offset, int len)
        {
            if (len == -1) len = buff.Length - offset;
            string[] retval = new string[2];
            // FindUnicodeNull returns an absolute index, so the lengths below subtract offset.
            int nullpos = FindUnicodeNull(buff, offset, len);
            if (nullpos < 0)
                throw new ApplicationException(StringForm("SplitUnicodeTextPair({0},{1},{2}) failed to find Unicode null", buff.Length, offset, len));
            retval[0] = UnicodeStringFromBytes(buff, offset, nullpos - offset);
            // The second string is decoded as 8-bit text, not UTF-16, and only from the 2 bytes
            // after the terminator up to offset + len.
            retval[1] = StringFromBytes(buff, nullpos + 2, offset + len - nullpos - 2);
            int termpos = retval[1].IndexOf("\0");
            if (termpos >= 0) retval[1] = retval[1].Substring(0, termpos);
            return retval;
        }

        /// <summary>Split a UTF8 text pair into two seperate UTF8 strings, dealing with the embedded null.</summary>
        /// <param name="buff">The byte buffer to use.</param>
        /// <param name="offset">The offset to begin looking at.</param>
        /// <param name="len">The maximum length to look at.</param>
        /// <returns>An array of two strings.</returns>
        public static string[] SplitUtf8TextPair(byte[] buff, int offset, int len)
        {
            if (len == -1) len = buff.Length - offset;
            string[] retval = new string[2];
            int nullpos = FindUtf8Null(buff, offset, len);
            if (nullpos < 0)
                throw new ApplicationException(StringForm("SplitUtf8TextPair({0},{1},{2}) failed to find null", buff.Length, offset, len));
            retval[0] = Utf8StringFromBytes(buff, offset, nullpos - offset);
            // The UTF-8 terminator is a single byte, so the second string starts one byte later;
            // it is read as 8-bit text.
            retval[1] = StringFromBytes(buff, nullpos + 1, offset + len - nullpos - 1);
            int termpos = retval[1].IndexOf("\0");
            if (termpos >= 0) retval[1] = retval[1].Substring(0, termpos);
            return retval;
        }

        /// <summary>Convert string to a buffer in 8-bit ASCII.</summary>
        /// <param name="s">The string to convert.</param>
        /// <param name="buffer">The buffer to fill.</param>
        /// <param name="offset">The offset to start changing.</param>
        public static void StringToBytes(string s, byte[] buffer, int offset)
        {
            byte[] ba = Encoding.Default.GetBytes(s);
            Buffer.BlockCopy(ba, 0, buffer, offset, ba.Length);
        }

        /// <summary>Trim a string of nonprinting garbage from the right hand side. This is meant to be
        /// used as a generic function to convert 8-bit tags which always pad their fixed length
        /// strings with spaces and nulls into normal strings.</summary>
        /// <param name="s">The string to trim.</param>
        /// <returns></returns>
        public static string Trims(string s)
        {
            if (s == null) return null;
            // Trailing spaces and nulls are dropped, then anything after an inner null is cut:
            // "ab\0cd  " gives "ab".
            string newstr = s.TrimEnd(" \0".ToCharArray());
            int termpos = newstr.IndexOf("\0");
            if (termpos >= 0) return newstr.Substring(0, termpos);
            return newstr;
        }

        /// <summary>Convert a byte buffer into a hexadecimal string representation.</summary>
        /// <param name="buffer">The byte array to use.</param>
        /// <param name="offset">Beginning offset in the buffer.</param>
        /// <param name="length">Number of bytes in the buffer to display. -1 means to the end of the buffer.</param>
        /// <param name="gap">The number of bytes it's ok to get reformatted (whitespace inserted) at.</param>
        /// <returns>The string representation of the byte buffer.</returns>
        public static string BytesToHexString(byte[] buffer, int offset, int length, int gap)
        {
            if (buffer == null) return null;
            if (buffer.Length == 0) return string.Empty;
            StringBuilder sb = new StringBuilder(buffer.Length*2);
            if (length == -1) length = buffer.Length - offset;
            // Checked after length is resolved, so -1 always fits; an empty buffer returns first
            // whatever offset is.
            if (offset < 0 || offset + length > buffer.Length) throw new ArgumentOutOfRangeException("offset", offset, "offset is negative or beyond the byte array length");
            for (int n = 0; n < length; ++n)
            {
                string so = StringForm("{0,2:x2}", buffer[offset + n]);
                // With gap 4, a space comes before bytes 4, 8 and so on: "00010203 0405".
                if (n > 0 && gap > 0 && n%gap == 0) sb.Append(" ");
                sb.Append(so);
            }

            return sb.ToString();
        }

        /// <summary>Convert the contents of a hex string into a buffer.</summary>
        /// <param name="s">The string to convert from hex to bytes.</param>
        /// <returns>The converted bytes.</returns>
        public static byte[] HexStringToBytes(string s)
        {
            if (!IsHexString(s)) throw new ArgumentException("Invalid hex characters", "s");
            // IsHexString guarantees an even count of hex digits, so every pair fills one byte.
            byte[] bytes = new byte[s.Length/2];
            string lower = s.ToLower(CultureInfo.CurrentCulture);
            for (int n = 0; n < s.Length; n += 2)
            {
                // The high digit is placed, shifted up 4 bits, then the low digit is OR-ed in:
                // "a5" gives 0xA5.
                bytes[n/2] = (byte) "0123456789abcdef".IndexOf(lower[n]);
                bytes[n/2] = (byte) (bytes[n/2] << 4);
                bytes[n/2] = (byte) (bytes[n/2] | (byte) "0123456789abcdef".IndexOf(lower[n + 1]));
            }

            return bytes;
        }

        /// <summary>Simple check to make sure the string is all hex (whitespace not allowed).
        /// Hex digits are case insensitive.</summary>
        /// <param name="s">The string to check.</param>
        /// <returns></returns>
        public static bool IsHexString(string s)
        {
            if (s == null) return false;
            // Requires one or more whole pairs, so an empty string is rejected.
            return Regex.Match(s, @"^(?:[0-9a-fA-F]{2})+$").Success;
        }

        /// <summary>Single re-usable StringBuilder for PrintByteArray.</summary>
        private static StringBuilder sb;

        /// <summary>Produce a log-friendly string from an array of bytes, useful for printing sample bytes.
        /// Output is of the form "<non-empty-size-hint>{XXXXXX...},
        /// or "<null>" or "<size-hint>empty>" for the other conditions. The maximum number of bytes displayed is controlled by the application.
        /// A maxBytes value of -1 disables DisplayMaximum.</summary>
        /// <param name="buffer">The array to format.</param>
        /// <param name="offset">The offset to start formatting at.</param>
        /// <param name="length">The number of bytes to use from the array.</param>
        /// <param name="maxBytes">The maximum number of bytes to display.</param>
        /// <returns>The formatted string.</returns>
        public static string PrintByteArray(byte[] buffer, int offset, int length, int maxBytes)
        {
            if (buffer == null) return null;
            if (length < 0) length = buffer.Length - offset;
            // Resets the shared static builder, which HashControls also uses, so neither may run
            // while the other is building.
            GetSB();
            // The length prefix is always written, in 4 hex digits, e.g. "<0x0010>" for 16 bytes.
            sb.AppendFormat("<0x{0,4:x4}>", length);
            // With an empty array only the prefix is returned.
            if (buffer.Length > 0)
            {
                // A maxBytes of -1 means no limit.
                if (maxBytes == -1) maxBytes = length;
                // ToString is expensive, optimize so we don't make strings that ToString won't use.
                if (length > maxBytes)
                    sb.AppendFormat("{0}+", BytesToHexString(buffer, offset, maxBytes, 0));
                else
                    sb.AppendFormat("{0}", BytesToHexString(buffer, offset, length, 0));
            }

            return sb.ToString();
        }

        /// <summary>Create a Bitmap object from the byte array.</summary>
        /// <param name="buffer">The buffer in memory holding image data.</param>
        /// <returns>The image.</returns>
        public static Bitmap BytesToBitmap(byte[] buffer)
        {
            if (buffer == null) return null;
            // The stream stays open because the Bitmap reads from it.
            return new Bitmap(new MemoryStream(buffer));
        }

        /// <summary>Convert a .NET Bitmap object to a byte array.</summary>
        /// <param name="image">The image to convert.</param>
        /// <returns>The array.</returns>
        public static byte[] BitmapToBytes(Bitmap image)
        {
            if (image == null) return null;
            MemoryStream ms = new MemoryStream(4096);
            // Images with a palette of 1 to 256 colours are saved as GIF; all others become JPEG,
            // which is lossy.
            if (image.Palette != null && image.Palette.Entries != null && image.Palette.Entries.Length > 0 && image.Palette.Entries.Length <= 256)
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
            else
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] ba = ms.ToArray();
            ms.Close();
            return ba;
        }

        /// <summary>Set the widths for a listview automatically to fit the widest elements of each column, with optional extra padding for the first column,
        /// typically that column contains image entries.</summary>
        /// <param name="lv">The list view to use.</param>
        /// <param name="extra">Extra padding for the first column.</param>
        /// <param name="hasImages">True if there are some images allocated.</param>
        public static void SetListViewAutoWidths(ListView lv, int extra, bool hasImages)
        {
            if (lv == null) return;
            Graphics g = lv.CreateGraphics();

            // One width per column, starting from the header text width.
            int[] widths = new int[lv.Columns.Count];

            // Widen the columns to at least the column header size.
            for (int n = 0; n < widths.Length; ++n)
                widths[n] = Convert.ToInt32(g.MeasureString(lv.Columns[n].Text, lv.Font).Width);

            // Widen the columns to accomodate all element width requirements.
            for (int k = 0; k < lv.Columns.Count; k += 1)
            {
                for (int j = 0; j < lv.Items.Count; j += 1)
                {
                    // Assumes every item has a sub-item for each column, or the index throws.
                    string t = lv.Items[j].SubItems[k].Text;
                    if (t != null && t.Length > 0)
                    {
                        int w = Convert.ToInt32(g.MeasureString(t, lv.Font).Width);
                        if (w > widths[k]) widths[k] = w;
                    }
                }

                // Twenty more pixels go to the first column only when hasImages is set, leaving
                // room for the icon.
                lv.Columns[k].Width = widths[k] + extra + (k == 0 && hasImages ? 20 : 0);
            }
            g.Dispose();
        }

        /// <summary>Hash the text controls in a control subtree (inclusive). Only processes text strings...</summary>
        /// <param name="parent">The parent of a container.</param>
        /// <returns>An int combining the text objets to look for changes.</returns>
        public static int HashControls(Control parent)
        {
            GetSB();
            NestedHashScan(parent);
            // String.GetHashCode is only stable within one process, so the value is only good for
            // change checks during the same run.
            return sb.ToString().GetHashCode();
        }

        /// <summary>Go through the Control array, accumulating text into a single string buffer.</summary>
        /// <param name="ctl">The control to recurse from.</param>
        private static void NestedHashScan(Control ctl)
        {
            // Only text boxes and combo boxes add to the hash, each as name then text, so a change
            // in any of them changes the hash.
            if (ctl is TextBox) sb.AppendFormat("{0}{1}", ctl.Name, ctl.Text);
            if (ctl is ComboBox) sb.AppendFormat("{0}{1}", ctl.Name, ctl.Text);
            if (ctl.HasChildren)
            {
                foreach (Control c in ctl.Controls)
                    NestedHashScan(c);
            }
        }

        /// <summary>Add a control to a container and size the containers parent to fit it.</summary>
        /// <param name="childControl">The control to embed.</param>
        /// <param name="containerControl">The container to embed it inside of.</param>
        /// <param name="parentForm">The parent form that contains both the child and container.</param>
        /// <param name="extraWidth">Extra horizontal width for the form.</param>
        /// <param name="extraHeight">Extra vertical width for the form.</param>
        /// <param name="pad">Padding on inside of container.</param>
        public static void SizeWindowToControl(Control childControl, Control containerControl, Form parentForm, int extraWidth, int extraHeight, int pad)
        {
            Size w = childControl.Size;
            // Width adds both side borders; height adds one border plus the caption bar.
            w.Width += 2*SystemInformation.BorderSize.Width + extraWidth + pad;
            w.Height += SystemInformation.BorderSize.Height + SystemInformation.CaptionHeight + extraHeight + pad;
            // The child is docked to fill after being added, so it fills the container once the
            // form is resized.
            containerControl.Controls.Add(childControl);
            childControl.Dock = DockStyle.Fill;
            parentForm.Size = w;
            // The minimum size is the computed size, so the form can't shrink below the control.
            parentForm.MinimumSize = w;
        }

        /// <summary>Create a shortened string name hint that can be created for indexing from a path. It would be better to hash it, but the hash function
        /// is not stable across .NET versions. This is all right, because any path based indexing I want to add should be usable only within a native code app
        /// or a .NET app of the same major version (or maybe same major+minor version).</summary>
        /// <param name="path">The input path.</param>
        /// <returns>An 8 digit hash of the path.</returns>
        public static string HashPath(string path)
        {
            // The path is lowercased invariantly so case differences hash alike. Math.Abs throws
            // for int.MinValue.
            int h = Math.Abs(path.ToLower(CultureInfo.InvariantCulture).GetHashCode());
            // Always 8 lowercase hex digits, zero-padded.
            return StringFormInv("{0,8:x8}", h);
        }

        /// <summary>Concatenate the strings of each column of a data row, optionally excluding names, and return the dotNET hash.</summary>
        /// <param name="row">The row of interest.</param>
        /// <returns>The hash.</returns>
        public static int HashDataRow(DataRow row, string[] excludeNames)
        {
            if (row == null) return 0;
            if (sb3 == null) sb3 = new StringBuilder();
            sb3.Length = 0;
            for (int n = 0; n < row.Table.Columns.Count; ++n)
            {
                DataColumn dc = row.Table.Columns[n];
                // Excluded names are matched exactly, case included. Null values add nothing, so a
                // null and an empty string hash alike.
                if (excludeNames == null || Array.IndexOf(excludeNames, dc.ColumnName) < 0)
                    if (!row.IsNull(n)) sb3.Append(row[n].ToString());
            }

            return sb3.ToString().GetHashCode();
        }

        /// <summary>Return an unsynchronized byte buffer from a synchronized one with embedded erroneous
        /// sync markers.</summary>
        /// <param name="buffin">The input buffer.</param>
        /// <returns></returns>
        public static byte[] UnsynchronizeBuffer(byte[] buffin)
        {
            if (buffin == null) return null;
            // Zeroth-order estimate of needed space. No MP3 will ever have a tag bigger than 150KB or so...
            byte[] buffo = new byte[(buffin.Length + 1)*3];
            int m = 0; // Mark the progress of filling our estimate buffer
            for (int n = 0; n < buffin.Length; ++n)
            {
                byte i = buffin[n];
                // At the last byte the follower is taken as 0xFF, so a trailing 0xFF always gets a
                // 0x00 appended.
                byte j = n >= buffin.Length - 1 ? (byte) 0xff : buffin[n + 1];
                // A 0xFF followed by 0xE0 or above, or by 0x00, gets a 0x00 inserted after it, so
                // FF E0 becomes FF 00 E0. The byte after FF is then copied on the next pass.
                if (i == 0xff && j >= 0xe0)
                {
                    buffo[m++] = 0xff;
                    buffo[m++] = 0x00;
                }
                else if (i == 0xff && j == 0x00)
                {
                    buffo[m++] = 0xff;
                    buffo[m++] = 0x00;
                }
                else
                    buffo[m++] = i;
            }

            // Copied down to the m bytes actually written.
            byte[] buffr = new byte[m];
            Buffer.BlockCopy(buffo, 0, buffr, 0, m);
            return buffr;
        }

        /// <summary>Return an unsynchronized byte buffer from a synchronized one with embedded erroneous
        /// sync markers.</summary>
        /// <param name="buffin">The input buffer.</param>
        /// <returns></returns>
        public static byte[] SynchronizeBuffer(byte[] buffin)
        {
            if (buffin == null) return null;
            // No more complex than a zeroth order guess.
            byte[] buffo = new byte[buffin.Length];
            int m = 0;
            for (int n = 0; n < buffin.Length;)
            {
                // The last byte has no follower, so it is copied without the pair checks that
                // would read past the end.
                if (n == buffin.Length - 1) // Off the end of the buffer
                {
                    buffo[m++] = buffin[n++];
                    continue;
                }

                // A follower of 0xE0 or above is a false sync, the bound UnsynchronizeBuffer uses.
                if (buffin[n] == 0xFF && buffin[n + 1] >= 0xE0)
                    throw new ArgumentException(StringForm("Synchronize buffer error at offset 0x{0:x}", n));
                // FF 00 becomes FF and the 00 is skipped, the inverse of UnsynchronizeBuffer: FF
                // 00 E0 gives FF E0.
                if (buffin[n] == 0xff && buffin[n + 1] == 0x00)
                {
                    buffo[m++] = buffin[n];
                    n += 2;
                    continue;
                }

                buffo[m++] = buffin[n++];
            }

            // Truncate it back down.
            byte[] buffr = new byte[m];
            Buffer.BlockCopy(buffo, 0, buffr, 0, m);
            return buffr;
        }

        /// <summary>Pops up a message box describing the error, using the standard formatting template.</summary>
        /// <param name="owner">The parent window.</param>
        /// <param name="maxLineLen">The wrap length for output lines.</param>
        /// <param name="icon">The icon to use for the message box.</param>
        /// <param name="format">The StringForm() format string.</param>
        /// <param name="args">The StringForm() args.</param>
        public static void Popup(IWin32Window owner, int maxLineLen, MessageBoxIcon icon, string format, params object[] args)
        {
            Popup(owner, maxLineLen, icon, null, format, args);
        }

        /// <summary>Pops up a message box describing the error, using the standard formatting template.</summary>
        /// <param name="owner">The parent window.</param>
        /// <param name="maxLineLen">The wrap length for output lines.</param>
        /// <param name="icon">The icon to use for the message box.</param>
        /// <param name="ex">The exception (optional) that should accompany this message.</param>
        /// <param name="format">The StringForm() format string.</param>
        /// <param name="args">The StringForm() args.</param>
        public static void Popup(IWin32Window owner, int maxLineLen, MessageBoxIcon icon, Exception ex, string format, params object[] args)
        {
            string s = StringForm(format, args);
            if (ex != null)
            {
                s += "\n\n";
                s += ConcatExceptionMessages(ex, "\n");
            }

            MessageBox.Show(owner, ExpandWrapString(s, maxLineLen), Application.ProductName, MessageBoxButtons.OK, icon);
        }

        /// <summary>Set the clipboard contents to the input String.</summary>
        /// <param name="text">The string to set to.</param>
        public static void SetClipboardText(string text)
        {
            // Passing true keeps the text on the clipboard after the application exits.
            Clipboard.SetDataObject(new DataObject(DataFormats.Text, text), true);
        }

        /// <summary>Retrieve a String from the clipboard. Return null if there is no Unicode text on the clipboard.</summary>
        /// <returns>The string or null.</returns>
        public static string GetClipboardText()
        {
            IDataObject iData = Clipboard.GetDataObject();
            // Checks for the text format first; with no text on the clipboard, null is returned.
            if (!iData.GetDataPresent(DataFormats.Text)) return null;
            return (string) iData.GetData(DataFormats.Text, true);
        }

        /// <summary>Return a String containing data saved to an ini file that is appropriate to the running assembly.
        /// This uses the Assembly.EntryAssembly() methods to get a version and assembly name.
        /// The directory structure is &lt;drive&gt;:\Documents and Settings\All Users\Application Data\&lt;companytname&gt;\&lt;assemblyName&gt;\&lt;version.major.version.minor&gt;\.
        /// Throws if the user doesn't have the rights to create the path it wants to create. No directories are created by this function; call Directory.CreateDirectory() to make them.</summary>
        /// <returns>The full path name.</returns>
        public static string GetPersistPath(string companyName)
        {
            string bpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); // "C:\Documents and Settings\All Users\Application Data";
            string coname = companyName == null ? "No Company Name" : companyName;
            // GetEntryAssembly is null when called from unmanaged code, and this line throws then.
            string asmname = Assembly.GetEntryAssembly().GetName().Name;
            Version aver = Assembly.GetEntryAssembly().GetName().Version;
            // Only major and minor form the folder, so builds of the same minor version share
            // data.
            string vers = StringForm("{0}.{1}", aver.Major, aver.Minor);
            return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}\\{2}\\{3}", bpath, coname, asmname, vers);
        }

        /// <summary>Produce a string form of the DataSet contents. Tries to work on everything unexpected as well.</summary>
        /// <param name="ds">The input DataSet.</param>
        /// <returns>The string representation.</returns>
        public static string DumpDataSet(DataSet ds)
        {
            if (ds == null) return @"DumpDataSet null";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DataSet '{0}'\n", IsEmpty(ds.DataSetName) ? "(unnamed)" : ds.DataSetName);
            for (int n = 0; n < ds.Tables.Count; ++n)
            {
                DataTable dt = ds.Tables[n];
                sb.AppendFormat(" Table.{0} '{1}' ({2})\n", n, dt.TableName, dt.Rows.Count);
                int cols = dt.Columns.Count;
                sb.Append("  Cols. ");
                for (int col = 0; col < cols; ++col)
                {
                    if (col > 0) sb.Append(",");
                    sb.AppendFormat("{0}", ds.Tables[n].Columns[col].ColumnName);
                }

                sb.Append("\n");
                for (int m = 0; m < dt.Rows.Count; ++m)
                {
                    DataRow dr = dt.Rows[m];
                    // Deleted rows can't give their values, so only their index is printed.
                    if (dr.RowState == DataRowState.Deleted)
                    {
                        sb.AppendFormat("   Row.{0} DELETED", m);
                        sb.Append("\n");
                        continue;
                    }

                    sb.AppendFormat("   Row.{0} ", m);
                    for (int col = 0; col < cols; ++col)
                    {
                        if (col > 0) sb.Append(",");
                        // Empty and null values print nothing, leaving just the comma.
                        if (IsNotEmpty(dr[col])) sb.Append(EscapeString(dr[col].ToString()));
                    }

                    sb.Append("\n");
                }
            }

            // Built with \n, then switched to the platform newline at the end.
            return sb.Replace("\n", Environment.NewLine).ToString();
        }

        /// <summary>Initialize the UNICODE encoder, which uses a Microsoft standard endian marker of FF FE.</summary>
        /// <returns>The encoding object.</returns>
        private static Encoding GetUEnc()
        {
            // Little-endian with a byte order mark, so GetPreamble gives the FF FE pair checked in
            // UnicodeStringFromBytes.
            if (uenc == null) uenc = new UnicodeEncoding(false, true);
            return uenc;
        }

        /// <summary>Initialize the UNICODE encoder, which uses a Microsoft standard endian marker of FE FF.</summary>
        /// <returns>The encoding object.</returns>
        private static Encoding GetUEncBE()
        {
            // Big-endian with a byte order mark, so GetPreamble gives FE FF.
            if (uencbe == null) uencbe = new UnicodeEncoding(true, true);
            return uencbe;
        }

        /// <summary>Since we like StringBuilders, and it gets used constantly, initialize it as static
        /// and reuse it like a static buffer.</summary>
        /// <returns></returns>
        private static StringBuilder GetSB()
        {
            // Created once and reused; clearing the length keeps the capacity.
            if (sb == null) sb = new StringBuilder(1024);
            sb.Length = 0;
            return sb;
        }
    }
}
