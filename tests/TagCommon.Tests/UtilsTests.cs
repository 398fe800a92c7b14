/*
 * Tests the static Utils helpers: escaping and checking strings, truncating and wrapping text,
 * culture-free number formatting, and turning exceptions into lines. It also covers short ISO 8601
 * dates, big-endian and sync-safe integers, unsynchronisation, buffer and hex helpers, and
 * decoding strings from byte ranges. The rest covers bitmap bytes, hashes, a DataSet dump, window
 * helpers and the persist path. Many byte helpers take an offset and a length in which -1 stands
 * for the rest of the buffer, as several cases below show.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;
using Orthogonal.TagCommon;
using Xunit;

namespace TagCommon.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void EscapeStringThenUnescapeStringGivesTheTextBack()
        {
            string text = "tab\there\nnew \u0001a d\u00e9cembre \u20ac2";
            string escaped = Utils.EscapeString(text);
            Assert.Equal("tab\\there\\nnew \\x01a d\\xe9cembre \\u20ac2", escaped);
            Assert.Equal(text, Utils.UnescapeString(escaped));

            // Text that already holds backslashes and a literal \xe9 still round-trips, so
            // backslashes themselves are escaped.
            text = "C:\\temp\\new\\xe9 \u00e9";
            Assert.Equal(text, Utils.UnescapeString(Utils.EscapeString(text)));
        }

        [Fact]
        public void EmptinessAndKindChecks()
        {
            // Empty means null, DBNull, a zero-length array, an empty string or DateTime.MinValue;
            // an array holding one zero is not empty, and neither is a single space.
            Assert.True(Utils.IsEmpty(null));
            Assert.True(Utils.IsEmpty(DBNull.Value));
            Assert.True(Utils.IsEmpty(new int[0]));
            Assert.True(Utils.IsEmpty(""));
            Assert.True(Utils.IsEmpty(DateTime.MinValue));
            Assert.False(Utils.IsEmpty(new int[] { 0 }));
            Assert.True(Utils.IsNotEmpty(" "));
            Assert.Equal("(null)", Utils.PrintObjType(null));
            // Arrays print as element type and length, other values as value[type].
            Assert.Equal("Byte[3]", Utils.PrintObjType(new byte[3]));
            Assert.Equal("5[Int32]", Utils.PrintObjType(5));
            // Characters up to U+00FF, such as é and à, do not count; the euro sign does.
            Assert.False(Utils.IsNonAsciiString("d\u00e9j\u00e0"));
            Assert.True(Utils.IsNonAsciiString("\u20ac"));
            // A lone carriage return is enough to count as multiline.
            Assert.True(Utils.IsMultilineString("a\rb"));
            Assert.False(Utils.IsMultilineString("ab"));
            // Only digits are allowed, leading zeros included; null is not numeric.
            Assert.True(Utils.IsNumericString("0123"));
            Assert.False(Utils.IsNumericString("12a"));
            Assert.False(Utils.IsNumericString(null));
        }

        [Fact]
        public void TruncatingWrappingJoiningAndTrimming()
        {
            // "a\tbcde" is 6 characters long and is cut to 3, so the result is the length in angle
            // brackets, the three escaped characters and a plus for the cut. Text within the limit
            // comes back escaped, without the prefix or the plus.
            Assert.Equal("<6>a\\tb+", Utils.SafeTruncString("a\tbcde", 3));
            Assert.Equal("a\\nb", Utils.SafeTruncString("a\nb", 5));
            Assert.Equal("(null)", Utils.SafeTruncString(null, 5));
            // A line breaks at the first space met once it holds at least 16 characters. In the
            // first text the spaces at positions 4, 9 and 14 are passed and the one at 19 becomes
            // a newline. In the second, the existing newline restarts the count, and the last
            // space, at 15, comes too early. Widths below 16 are rejected.
            Assert.Equal("aaaa bbbb cccc dddd\neeee ffff gggg hh", Utils.ExpandWrapString("aaaa bbbb cccc dddd eeee ffff gggg hh", 16));
            Assert.Equal("one two\nthree four five six", Utils.ExpandWrapString("one two\nthree four five six", 16));
            Assert.Throws<ArgumentNullException>(() => Utils.ExpandWrapString(null, 16));
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.ExpandWrapString("x", 15));
            // Null entries print as (null), a null separator joins with nothing, and a null array
            // gives null.
            Assert.Equal("a,(null),b", Utils.ConcatStringArray(new string[] { "a", null, "b" }, ","));
            Assert.Equal("ab", Utils.ConcatStringArray(new string[] { "a", "b" }, null));
            Assert.Null(Utils.ConcatStringArray(null, ","));
            // Text is cut at the first NUL and trailing spaces are removed, so both inputs give
            // ab.
            Assert.Equal("ab", Utils.Trims("ab\0cd  "));
            Assert.Equal("ab", Utils.Trims("ab \0\0"));
            Assert.Null(Utils.Trims(null));
        }

        [Fact]
        public void NumbersAndFormatsAreCultureFree()
        {
            // The invariant form writes 1.5 whatever the current culture is; StringForm follows
            // the current culture, as string.Format does.
            Assert.Equal("1.5|x", Utils.StringFormInv("{0:0.0}|{1}", 1.5, "x"));
            Assert.Equal(string.Format("{0:0.0}", 1.5), Utils.StringForm("{0:0.0}", 1.5));
            Assert.Equal("-12", Utils.NumStr(-12));
            Assert.Equal("3000000000", Utils.NumStr(3000000000L));
            // A decimal keeps its scale, so 1.50m prints with two decimals.
            Assert.Equal("1.50", Utils.NumStr(1.50m));
            Assert.Equal("True", Utils.BoolStr(true));
            Assert.Equal(-7, Utils.ParseInt("-7"));
            Assert.Equal(2.25m, Utils.ParseDecimal("2.25"));
            // The separator goes between the numbers, and a null array gives null.
            Assert.Equal("1, 2, 3", Utils.IntArrayToString(new int[] { 1, 2, 3 }, ", "));
            Assert.Equal("1.5;2", Utils.DecimalArrayToString(new decimal[] { 1.5m, 2m }, ";"));
            Assert.Null(Utils.IntArrayToString(null, ","));
            Assert.Null(Utils.DecimalArrayToString(null, ","));
        }

        [Fact]
        public void ExceptionsAreUnstrungOuterFirstWithNumberedMessages()
        {
            Exception ex;
            try { throw new InvalidOperationException("outer\nline", new ArgumentException("inner")); }
            catch (Exception e) { ex = e; }

            string[] lines = Utils.UnstringException(ex);
            // The first line holds type and message with the newline kept; stack-frame lines
            // starting with a dash follow, and the innermost exception comes last.
            Assert.Equal("InvalidOperationException outer\nline", lines[0]);
            Assert.StartsWith("- ", lines[1]);
            Assert.Equal("ArgumentException inner", lines[lines.Length - 1]);

            // Messages are numbered from 1, outer first, with newlines escaped; asking twice gives
            // the same result.
            string[] expected = { "[1] InvalidOperationException: outer\\nline", "[2] ArgumentException: inner" };
            Assert.Equal(expected, Utils.UnstringExceptionMessages(ex));
            Assert.Equal(expected, Utils.UnstringExceptionMessages(ex));
            Assert.Equal(expected[0] + " | " + expected[1], Utils.ConcatExceptionMessages(ex, " | "));
        }

        [Fact]
        public void ShortIso8601FormsRoundTrip()
        {
            // A missing month or day becomes 1. Each of the four forms round-trips, so To8601
            // leaves off trailing time parts that are zero.
            Assert.Equal(new DateTime(2006, 1, 1), Utils.Parse8601("2006"));
            Assert.Equal(new DateTime(2006, 10, 1), Utils.Parse8601("2006-10"));
            foreach (string s in new string[] { "2006-10-09", "2006-09-09T10", "2006-09-09T10:37", "2006-09-09T10:37:39" })
                Assert.Equal(s, Utils.To8601(Utils.Parse8601(s)));
            Assert.Equal(new DateTime(2006, 9, 9, 10, 37, 0), Utils.Parse8601("2006-09-09T10:37"));
            // Null, too-short, non-digit and zone-suffixed text all give DateTime.MinValue rather
            // than throwing.
            foreach (string bad in new string[] { null, "200", "20x6", "2006-09-09T10:37:39Z" })
                Assert.Equal(DateTime.MinValue, Utils.Parse8601(bad));

            // Reasonable years run from 1900 to ten years after the current one, both ends
            // included.
            int limit = DateTime.Now.Year + 10;
            Assert.True(Utils.IsReasonableYear("1900"));
            Assert.True(Utils.IsReasonableYear(limit.ToString()));
            Assert.False(Utils.IsReasonableYear("1899"));
            Assert.False(Utils.IsReasonableYear((limit + 1).ToString()));
            Assert.False(Utils.IsReasonableYear(null));
        }

        [Fact]
        public void ByteHelpersRoundTrip()
        {
            byte[] b = new byte[6];
            // Sync-safe bytes carry seven bits each, with the top bit clear: 255 over two bytes is
            // 0x01, 0x7F, since 1 × 128 + 127 = 255, written from offset 1. 0x0FFFFFFF is the
            // largest value four such bytes can hold.
            Utils.SizeToSyncSafe(255, b, 1, 2);
            Assert.Equal(new byte[] { 0, 0x01, 0x7F, 0, 0, 0 }, b);
            Assert.Equal(255, Utils.SizeFromSynchSafe(b, 1, 2));
            Utils.SizeToSyncSafe(0x0FFFFFFF, b, 0, 4);
            Assert.Equal(0x0FFFFFFF, Utils.SizeFromSynchSafe(b, 0, 4));

            // Big-endian puts the most significant byte first; -2 round-trips through the sign
            // bit, and the three-byte form works the same way.
            Utils.Int32ToBigBytes(0x01020304, b, 1);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new ArraySegment<byte>(b, 1, 4));
            Assert.Equal(0x01020304, Utils.BigBytesToInt32(b, 1));
            Utils.Int32ToBigBytes(-2, b, 0);
            Assert.Equal(-2, Utils.BigBytesToInt32(b, 0));
            Utils.Int32ToBigBytes3(0x7A0B0C, b, 3);
            Assert.Equal(new byte[] { 0x7A, 0x0B, 0x0C }, new ArraySegment<byte>(b, 3, 3));
            Assert.Equal(0x7A0B0C, Utils.BigBytes3ToInt32(b, 3));
            // Length -1 reads to the end, so bytes 1, 2 give 1 × 256 + 2 = 258. Eight 0xFF bytes
            // read as a signed long give -1, and more than eight bytes are refused.
            Assert.Equal(258L, Utils.BigBytesToLong(new byte[] { 9, 1, 2 }, 1, -1));
            Assert.Equal(-1L, Utils.BigBytesToLong(new byte[] { 255, 255, 255, 255, 255, 255, 255, 255 }, 0, 8));
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.BigBytesToLong(new byte[9], 0, 9));
        }

        [Fact]
        public void UnsynchronisationInsertsAZeroAfterFalseSyncsAndSynchronisationTakesItOut()
        {
            // A 0x00 is inserted after each 0xFF that comes before 0x00 or before a byte of 0xE0
            // or more, and after a 0xFF at the end. So FF E0 becomes FF 00 E0, FF 00 becomes FF 00
            // 00, FF DF stays, and the final FF becomes FF 00. Synchronising takes those zeros out
            // again.
            byte[] raw = { 0xFF, 0xE0, 0x41, 0xFF, 0x00, 0xFF, 0xDF, 0xFF };
            byte[] unsync = Utils.UnsynchronizeBuffer(raw);
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xE0, 0x41, 0xFF, 0x00, 0x00, 0xFF, 0xDF, 0xFF, 0x00 }, unsync);
            Assert.Equal(raw, Utils.SynchronizeBuffer(unsync));
            // A 0xFF directly followed by 0xE0 cannot occur in unsynchronised data, so it is
            // refused.
            Assert.Throws<ArgumentException>(() => Utils.SynchronizeBuffer(new byte[] { 0x41, 0xFF, 0xE0 }));
            Assert.Null(Utils.UnsynchronizeBuffer(null));
        }

        [Fact]
        public void BufferFillAndHexHelpers()
        {
            byte[] b = new byte[5];
            // Length -1 fills from offset 1 to the end; the filled range tests true, and a range
            // that takes in the untouched zero tests false.
            Utils.FillBuff(b, 1, -1, 0xAA);
            Assert.Equal(new byte[] { 0, 0xAA, 0xAA, 0xAA, 0xAA }, b);
            Assert.True(Utils.IsBufferFilled(b, 1, -1));
            Assert.False(Utils.IsBufferFilled(b, 0, 2));
            Utils.ZeroBuff(b, 2, 2);
            Assert.Equal(new byte[] { 0, 0xAA, 0, 0, 0xAA }, b);

            byte[] data = { 0, 1, 2, 3, 0xA5, 0xFF };
            // Hex digits are lower case, with a space after every 4 bytes; parsing accepts either
            // case.
            Assert.Equal("00010203 a5ff", Utils.BytesToHexString(data, 0, -1, 4));
            Assert.Equal(data, Utils.HexStringToBytes("00010203A5ff"));
            // Offset 4 with 3 bytes runs past the end of the 6-byte array.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.BytesToHexString(data, 4, 3, 0));
            // An odd number of digits, or no digits at all, is not a hex string; non-hex text
            // throws.
            Assert.False(Utils.IsHexString("abc"));
            Assert.False(Utils.IsHexString(""));
            Assert.Throws<ArgumentException>(() => Utils.HexStringToBytes("zz"));

            // The prefix is the byte count of the range as four hex digits. At most 3 bytes
            // follow, with a plus when more remain, and -1 shows them all.
            Assert.Equal("<0x0006>000102+", Utils.PrintByteArray(data, 0, -1, 3));
            Assert.Equal("<0x0002>a5ff", Utils.PrintByteArray(data, 4, -1, -1));
            Assert.Equal("<0x0000>", Utils.PrintByteArray(new byte[0], 0, -1, -1));
            Assert.Null(Utils.PrintByteArray(null, 0, -1, -1));
        }

        [Fact]
        public void StringsFromBytes()
        {
            byte[] le = { 0xFF, 0xFE, (byte)'h', 0, (byte)'i', 0 };
            byte[] be = { 0xFE, 0xFF, 0, (byte)'h', 0, (byte)'i' };
            // The byte-order mark selects little- or big-endian; the range from offset 2, which
            // has no mark, reads as little-endian.
            Assert.Equal("hi", Utils.UnicodeStringFromBytes(le, 0, -1));
            Assert.Equal("hi", Utils.UnicodeStringFromBytes(be, 0, -1));
            Assert.Equal("hi", Utils.UnicodeStringFromBytes(le, 2, 4));
            // An empty range gives an empty string, and an odd byte count is refused.
            Assert.Equal(string.Empty, Utils.UnicodeStringFromBytes(le, 6, -1));
            Assert.Throws<ArgumentException>(() => Utils.UnicodeStringFromBytes(le, 0, 3));

            byte[] ascii = Encoding.ASCII.GetBytes("ab\0cd\0ef");
            // A pair is the text before the first NUL and the text after it, up to the next NUL;
            // when the range ends before a second string, the second is null.
            Assert.Equal("b", Utils.StringFromBytes(ascii, 1, 1));
            Assert.Equal(new string[] { "ab", "cd" }, Utils.StringPairFromBytes(ascii, 0, -1));
            Assert.Equal(new string[] { "ab", null }, Utils.StringPairFromBytes(ascii, 0, 2));
            // The index found is an absolute index into the array; no NUL in the range gives -1.
            Assert.Equal("cd", Utils.StringFromNullTerminatedBytes(ascii, 3, -1));
            Assert.Equal(5, Utils.FindNull(ascii, 3, -1));
            Assert.Equal(-1, Utils.FindNull(ascii, 6, -1));

            byte[] utf8 = Encoding.UTF8.GetBytes("\u00e9t\u00e9\0\u00fcber\0");
            // Plain decoding keeps the NULs; é takes two bytes, so the first NUL is at byte 5.
            Assert.Equal("\u00e9t\u00e9\0\u00fcber\0", Utils.Utf8StringFromBytes(utf8, 0, -1));
            Assert.Equal(new string[] { "\u00e9t\u00e9", "\u00fcber" }, Utils.Utf8StringPairFromBytes(utf8, 0, -1));
            Assert.Equal("\u00e9t\u00e9", Utils.Utf8StringFromNullTerminatedBytes(utf8, 0, -1));
            Assert.Equal(5, Utils.FindUtf8Null(utf8, 0, -1));

            byte[] pair = { (byte)'a', 0, 0, (byte)'b', 0, 0, (byte)'c', 0 };
            // Only NUL pairs at even offsets from the start count. Bytes 1 and 2 are split across
            // pairs, so the first match is at 4, and a range of 5 bytes cuts that pair off. The
            // bytes 0x00, 0x62 at offset 2, read little-endian, give U+6200.
            Assert.Equal(4, Utils.FindUnicodeNull(pair, 0, -1));
            Assert.Equal(-1, Utils.FindUnicodeNull(pair, 0, 5));
            Assert.Equal("a\u6200", Utils.UnicodeStringFromNullTerminatedBytes(pair, 0, -1));
            Assert.Equal(new string[] { "a\u6200", "c" }, Utils.UnicodeStringPairFromBytes(pair, 0, -1));
            // Starting at the end of the array leaves nothing to split, which gives null.
            Assert.Null(Utils.UnicodeStringPairFromBytes(pair, 8, -1));

            byte[] link = { 0xFF, 0xFE, (byte)'A', 0, 0, 0, (byte)'u', (byte)'r', (byte)'l', 0 };
            // The first string is UTF-16 with a byte-order mark and a two-byte terminator; the
            // second is read from the following bytes as single-byte text.
            Assert.Equal(new string[] { "A", "url" }, Utils.SplitUnicodeTextPair(link, 0, -1));
            Assert.Equal(new string[] { "\u00e9t\u00e9", "\u00fcber" }, Utils.SplitUtf8TextPair(utf8, 0, -1));
            // The first four bytes hold no terminator, which throws.
            Assert.Throws<ApplicationException>(() => Utils.SplitUtf8TextPair(utf8, 0, 4));

            byte[] target = new byte[4];
            // The characters are written as bytes from offset 1; the bytes around them keep their
            // values.
            Utils.StringToBytes("ab", target, 1);
            Assert.Equal(new byte[] { 0, (byte)'a', (byte)'b', 0 }, target);
        }

        [Fact]
        public void BitmapsGoToBytesAndBackAtTheirSize()
        {
            Bitmap colour = new Bitmap(7, 5);
            // A non-indexed bitmap round-trips at its size; an 8-bit indexed one is encoded as
            // GIF, as its header shows.
            Assert.Equal(new Size(7, 5), Utils.BytesToBitmap(Utils.BitmapToBytes(colour)).Size);
            Bitmap indexed = new Bitmap(6, 4, PixelFormat.Format8bppIndexed);
            byte[] gif = Utils.BitmapToBytes(indexed);
            Assert.Equal("GIF", Encoding.ASCII.GetString(gif, 0, 3));
            Assert.Equal(new Size(6, 4), Utils.BytesToBitmap(gif).Size);
            Assert.Null(Utils.BitmapToBytes(null));
            Assert.Null(Utils.BytesToBitmap(null));
        }

        [Fact]
        public void HashesAndDataSetDump()
        {
            // The hash is eight lower-case hex digits, and case in the path is ignored.
            Assert.Matches("^[0-9a-f]{8}$", Utils.HashPath(@"C:\Music\A.mp3"));
            Assert.Equal(Utils.HashPath(@"C:\Music\A.mp3"), Utils.HashPath(@"c:\music\a.MP3"));
            Assert.NotEqual(Utils.HashPath(@"C:\Music\A.mp3"), Utils.HashPath(@"C:\Music\B.mp3"));

            DataSet ds = new DataSet("music");
            DataTable table = ds.Tables.Add("tracks");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("title", typeof(string));
            table.Columns.Add("stamp", typeof(string));
            DataRow row = table.Rows.Add(1, "a\tb", "t1");
            table.Rows.Add(2, null, "t2");
            table.Rows.Add(3, "gone", "t3");
            table.AcceptChanges();
            // The third row is accepted before it is deleted, so it stays in the table marked as
            // deleted instead of disappearing.
            table.Rows[2].Delete();

            // Excluded columns are named. Changing only stamp leaves the hash alone, while hashing
            // with no exclusions or after editing title changes it; a null row gives 0.
            string[] exclude = { "stamp" };
            int hash = Utils.HashDataRow(row, exclude);
            row["stamp"] = "t9";
            Assert.Equal(hash, Utils.HashDataRow(row, exclude));
            Assert.NotEqual(hash, Utils.HashDataRow(row, null));
            row["title"] = "c";
            Assert.NotEqual(hash, Utils.HashDataRow(row, exclude));
            Assert.Equal(0, Utils.HashDataRow(null, exclude));

            string nl = Environment.NewLine;
            // The table count includes the deleted row. Values are joined by commas, with null as
            // nothing, and a deleted row prints as DELETED; row 0 shows the edits made above.
            Assert.Equal("DataSet 'music'" + nl + " Table.0 'tracks' (3)" + nl + "  Cols. id,title,stamp" + nl +
                "   Row.0 1,c,t9" + nl + "   Row.1 2,,t2" + nl + "   Row.2 DELETED" + nl, Utils.DumpDataSet(ds));
            Assert.Equal("DumpDataSet null", Utils.DumpDataSet(null));

            using (Form form = new Form())
            {
                Panel panel = new Panel();
                TextBox box = new TextBox();
                Label label = new Label();
                panel.Controls.Add(box);
                form.Controls.Add(panel);
                form.Controls.Add(label);
                // Text in the nested TextBox feeds the hash; the Label's text does not.
                int before = Utils.HashControls(form);
                label.Text = "other";
                Assert.Equal(before, Utils.HashControls(form));
                box.Text = "edited";
                Assert.NotEqual(before, Utils.HashControls(form));
            }
        }

        [Fact]
        public void WindowHelpers()
        {
            using (Form form = new Form())
            {
                ListView lv = new ListView();
                lv.View = View.Details;
                lv.Columns.Add("A");
                lv.Columns.Add("B");
                lv.Items.Add(new ListViewItem(new string[] { "a much longer first column text", "b" }));
                form.Controls.Add(lv);
                // Columns are sized to their content; with padding 10 and true, the first column
                // gains 30 and the second gains 10.
                Utils.SetListViewAutoWidths(lv, 0, false);
                int first = lv.Columns[0].Width, second = lv.Columns[1].Width;
                Assert.True(first > 3 * second);
                Utils.SetListViewAutoWidths(lv, 10, true);
                Assert.Equal(first + 30, lv.Columns[0].Width);
                Assert.Equal(second + 10, lv.Columns[1].Width);

                Panel container = new Panel();
                Button child = new Button();
                child.Size = new Size(200, 100);
                form.Controls.Add(container);
                // The child is docked to fill the container, and the form is sized to fit it.
                // Width adds both borders plus 10 + 4; height adds one border, the caption and 20
                // + 4. The same size becomes the minimum.
                Utils.SizeWindowToControl(child, container, form, 10, 20, 4);
                Size expected = new Size(200 + 2 * SystemInformation.BorderSize.Width + 14,
                    100 + SystemInformation.BorderSize.Height + SystemInformation.CaptionHeight + 24);
                Assert.Equal(expected, form.Size);
                Assert.Equal(expected, form.MinimumSize);
                Assert.Same(container, child.Parent);
                Assert.Equal(DockStyle.Fill, child.Dock);
            }

            string shown = null;
            Timer timer = new Timer();
            timer.Interval = 100;
            // Popup blocks in a modal message box, so a timer on the same thread finds the box
            // among the open forms, reads its text from a private field and closes it.
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name != "MessageBoxForm") continue;
                    shown = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
                    timer.Stop();
                    f.Close();
                    break;
                }
            };
            timer.Start();
            Utils.Popup(null, 20, MessageBoxIcon.Error, new InvalidOperationException("bad thing"), "Could not open {0} because it is gone", "x.txt");
            // The text is wrapped at 20 by the same rule as above: the space at position 20, after
            // x.txt, breaks the line, as does the space after the colon. A blank line separates
            // the numbered exception messages.
            Assert.Equal("Could not open x.txt\nbecause it is gone\n\n[1] InvalidOperationException:\nbad thing", shown);

            // The clipboard text is read back unchanged.
            Utils.SetClipboardText("clip text");
            Assert.Equal("clip text", Utils.GetClipboardText());
        }

        [Fact]
        public void PersistPathNamesCompanyProgramAndVersion()
        {
            // GetPersistPath reads the entry assembly, which a test host lacks: a small program runs it.
            string exe = Path.Combine(Path.GetTempPath(), "PersistProbe.exe");
            CompilerParameters options = new CompilerParameters(new string[] { typeof(Utils).Assembly.Location }, exe);
            options.GenerateExecutable = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "[assembly: System.Reflection.AssemblyVersion(\"2.3.4.5\")] class Probe { static void Main() { " +
                "System.AppDomain.CurrentDomain.SetData(\"path\", Orthogonal.TagCommon.Utils.GetPersistPath(\"Acme\")); } }");
            Assert.Empty(results.Errors);

            // A new domain with the current setup runs the probe as its entry assembly. The path
            // is read before the domain is unloaded, and unloading comes before the file is
            // deleted.
            AppDomain domain = AppDomain.CreateDomain("probe", null, AppDomain.CurrentDomain.SetupInformation);
            domain.ExecuteAssembly(exe);
            string path = (string)domain.GetData("path");
            AppDomain.Unload(domain);
            File.Delete(exe);
            // The path is made of the common application data folder, the given company name, the
            // program's name, and its major and minor version.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Acme\\PersistProbe\\2.3", path);
        }
    }
}
