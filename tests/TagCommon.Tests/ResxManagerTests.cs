/*
 * Tests ResxManager on the test assembly's resources, through the instance CommandTests keeps. It
 * covers strings with optional format arguments, icons at three sizes, bitmaps, and null for any
 * missing name.
 */
using System.Drawing;
using Orthogonal.TagCommon;
using Xunit;

namespace TagCommon.Tests
{
    public class ResxManagerTests
    {
        ResxManager resman = CommandTests.Resources;

        [Fact]
        public void ReadsStringsIconsAndBitmaps()
        {
            Assert.Equal("Open a file", resman.GetString("TipOpen"));
            // Extra arguments are formatted into the stored text.
            Assert.Equal("Hello a, b", resman.GetString("Greeting", "a", "b"));
            Assert.Equal("Open File", resman.GetKeyString("Open"));
            Assert.NotNull(resman.GetIcon("IconOpen"));
            // Small, medium and large are 16, 32 and 48 pixels, the same sizes SizableToolButton
            // shows.
            Assert.Equal(new Size(16, 16), resman.GetIconSmall("IconOpen").Size);
            Assert.Equal(new Size(32, 32), resman.GetIconMedium("IconOpen").Size);
            Assert.Equal(new Size(48, 48), resman.GetIconLarge("IconOpen").Size);
            Assert.Equal(new Size(4, 3), resman.GetBitmap("Picture").Size);
        }

        [Fact]
        public void MissingNamesGiveNullAndTextWithoutArgsIsNotFormatted()
        {
            Assert.Null(resman.GetString("Missing"));
            // A missing name gives null even when arguments are passed, and nothing is formatted.
            Assert.Null(resman.GetString("Missing", "a"));
            Assert.Null(resman.GetKeyString("Missing"));
            Assert.Null(resman.GetIcon("Missing"));
            Assert.Null(resman.GetIconSmall("Missing"));
            Assert.Null(resman.GetBitmap("Missing"));
            // An empty argument array returns the text unformatted, braces included.
            Assert.Equal("Hello {0}, {1}", resman.GetString("Greeting", new object[0]));
        }
    }
}
