/*
 * Tests CommandProvider, which attaches a command name and resource keys to toolstrip items and
 * turns their clicks into one Command event. It also tests SizableToolButton, whose image follows
 * its icon and its size. xUnit builds a new instance for every test, so the provider and the four
 * items named in the constructor start fresh each time, with three items sharing the name Open.
 * The static ResxManager is also used by ResxManagerTests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Orthogonal.TagCommon;
using Xunit;

namespace TagCommon.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Reads the resources embedded in this test assembly under that base name; the strings,
        /// icons and bitmaps asserted here and in ResxManagerTests come from it.
        /// </summary>
        internal static readonly ResxManager Resources =
            new ResxManager("TagCommon.Tests.TestResources", typeof(CommandTests).Assembly);

        CommandProvider provider = new CommandProvider();
        ToolStripMenuItem menuOpen = new ToolStripMenuItem("Open");
        SizableToolButton buttonOpen = new SizableToolButton();
        /// <summary>
        /// A plain ToolStripButton with the same name shows which items SetEnabled leaves alone.
        /// </summary>
        ToolStripButton plainOpen = new ToolStripButton();
        ToolStripMenuItem menuExit = new ToolStripMenuItem("Exit");

        public CommandTests()
        {
            provider.SetCommandName(menuOpen, "Open");
            provider.SetCommandName(buttonOpen, "Open");
            provider.SetCommandName(plainOpen, "Open");
            provider.SetCommandName(menuExit, "Exit");
        }

        [Fact]
        public void ClickingAnItemRaisesCommandWithItsName()
        {
            List<string> names = new List<string>();
            object lastSender = null;
            provider.Command += delegate(object s, CommandEventArgs e) { names.Add(e.CommandName); lastSender = s; };

            menuOpen.PerformClick();
            buttonOpen.PerformClick();
            menuExit.PerformClick();

            Assert.Equal(new[] { "Open", "Open", "Exit" }, names);
            // The event's sender is the clicked item, not the provider.
            Assert.Same(menuExit, lastSender);
            Assert.Equal("Open", provider.GetCommandName(buttonOpen));
        }

        [Fact]
        public void ExtendsOnlyToolStripItemsAndIgnoresAnEmptyCommandName()
        {
            Assert.True(provider.CanExtend(new ToolStripMenuItem()));
            Assert.False(provider.CanExtend(new Button()));

            ToolStripMenuItem unnamed = new ToolStripMenuItem();
            // An empty name counts as no name: GetCommandName gives null and a click raises
            // nothing.
            provider.SetCommandName(unnamed, "");
            int raised = 0;
            provider.Command += delegate { raised++; };
            unnamed.PerformClick();
            Assert.Null(provider.GetCommandName(unnamed));
            Assert.Equal(0, raised);
        }

        [Fact]
        public void SetEnabledAndSetCheckedChangeTheCommandsItems()
        {
            provider.SetEnabled("Open", false);
            provider.SetChecked("Open", true);

            // Only the menu item and the SizableToolButton are disabled; the plain ToolStripButton
            // and the item named Exit are not. Checked is set on the menu item alone.
            Assert.False(menuOpen.Enabled);
            Assert.False(buttonOpen.Enabled);
            Assert.True(plainOpen.Enabled);
            Assert.True(menuExit.Enabled);
            Assert.True(menuOpen.Checked);
            Assert.False(buttonOpen.Checked);
            Assert.False(menuExit.Checked);

            provider.SetEnabled("Open", true);
            Assert.True(menuOpen.Enabled);
            Assert.True(buttonOpen.Enabled);
        }

        [Fact]
        public void ApplyResourcesSetsTextsIconsAndTipsAndSetButtonSizeResizes()
        {
            // Text and menu icon keys go to menu items, tip and button icon keys go to buttons;
            // the keys given for Exit name no resource.
            provider.SetTextKey(menuOpen, "MenuOpen");
            provider.SetMenuIconKey(menuOpen, "IconOpen");
            provider.SetButtonTipKey(buttonOpen, "TipOpen");
            provider.SetButtonIconKey(buttonOpen, "IconOpen");
            provider.SetTextKey(menuExit, "NoSuchText");
            provider.SetMenuIconKey(menuExit, "NoSuchIcon");

            provider.ApplyResources(Resources);

            Assert.Equal("&Open...", menuOpen.Text);
            Assert.Equal(new Size(16, 16), menuOpen.Image.Size);
            Assert.Equal("Open a file", buttonOpen.ToolTipText);
            Assert.Equal(new Size(16, 16), buttonOpen.Image.Size);
            // Missing keys leave the existing text and the absent image as they were.
            Assert.Equal("Exit", menuExit.Text);
            Assert.Null(menuExit.Image);

            // Resizes the registered SizableToolButton, here from 16 to 48 pixels.
            provider.SetButtonSize(ToolButtonSize.Large);
            Assert.Equal(new Size(48, 48), buttonOpen.Image.Size);
        }

        [Fact]
        public void SizableToolButtonShowsItsIconAtTheButtonSize()
        {
            // At the default size the image is 16 by 16; Medium gives 32 and Large gives 48.
            SizableToolButton button = new SizableToolButton();
            button.Icon = Resources.GetIcon("IconOpen");
            Assert.Equal(new Size(16, 16), button.Image.Size);

            button.ButtonSize = ToolButtonSize.Medium;
            Assert.Equal(new Size(32, 32), button.Image.Size);

            button.ButtonSize = ToolButtonSize.Large;
            // The centre pixel of the 48-pixel image is red, showing that the image is drawn from
            // the icon and is not merely a blank bitmap of that size.
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)button.Image).GetPixel(24, 24).ToArgb());

            button.Icon = null;
            // Clearing the icon clears the image as well.
            Assert.Null(button.Image);
        }
    }
}
