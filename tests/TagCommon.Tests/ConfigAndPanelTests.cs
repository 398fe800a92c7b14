/*
 * Tests XmlSerializerSectionHandler, which builds a configuration section's object by XML
 * deserialization into the type named in the section, and tests GradientPanel's painting and its
 * toolbox bitmap.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using ALTATEC.Common;
using Orthogonal.TagCommon;
using Xunit;

namespace TagCommon.Tests
{
    /// <summary>
    /// The root name must match the section element, or deserializing &lt;sample&gt; fails; the
    /// public fields become its child elements.
    /// </summary>
    [XmlRoot("sample")]
    public class SampleSection
    {
        public string Title;
        public int Limit;
    }

    public class ConfigAndPanelTests
    {
        [Fact]
        public void GetSectionGivesTheObjectOfTheSectionsType()
        {
            // Relies on the test host's configuration file holding a sample section with these two
            // values.
            SampleSection section = (SampleSection)ConfigurationManager.GetSection("sample");
            Assert.Equal("From app.config", section.Title);
            Assert.Equal(42, section.Limit);
        }

        [Fact]
        public void ASectionWithoutTypeOrTargetIsAnArgumentException()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r><sample target='t'/><sample type='TagCommon.Tests.SampleSection, TagCommon.Tests'/></r>");
            XmlSerializerSectionHandler handler = new XmlSerializerSectionHandler();
            // Each element lacks one attribute, and ParamName names the missing one: type for the
            // first, target for the second.
            Assert.Equal("type", Assert.Throws<ArgumentException>(() => handler.Create(null, null, doc.DocumentElement.ChildNodes[0])).ParamName);
            Assert.Equal("target", Assert.Throws<ArgumentException>(() => handler.Create(null, null, doc.DocumentElement.ChildNodes[1])).ParamName);
        }

        [Fact]
        public void GradientPanelPaintsFromInitialToFinalColor()
        {
            using (Form form = new Form())
            {
                GradientPanel panel = new GradientPanel();
                panel.Size = new Size(100, 20);
                panel.InitialColor = Color.Red;
                panel.FinalColor = Color.Blue;
                panel.GradientMode = LinearGradientMode.Vertical;
                form.Controls.Add(panel);
                // Showing the form creates the panel's handle, so DrawToBitmap paints a real
                // frame.
                form.Show();

                Bitmap bmp = new Bitmap(100, 20);
                panel.DrawToBitmap(bmp, new Rectangle(0, 0, 100, 20));
                // A vertical gradient runs from the top row, near red, to the bottom row, near
                // blue, and is the same colour all across each row.
                Assert.True(bmp.GetPixel(50, 0).R > 200 && bmp.GetPixel(50, 0).B < 50);
                Assert.True(bmp.GetPixel(50, 19).B > 200 && bmp.GetPixel(50, 19).R < 50);
                Assert.Equal(bmp.GetPixel(0, 10), bmp.GetPixel(99, 10));
            }

            // Loads the GIF embedded next to the GradientPanel type and checks that it is 16 by
            // 16.
            Image toolbox = new ToolboxBitmapAttribute(typeof(GradientPanel), "GradientPanel.gif").GetImage(typeof(GradientPanel));
            Assert.Equal(new Size(16, 16), toolbox.Size);
        }
    }
}
