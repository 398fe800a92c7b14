/*
 * Tests XmlOptionBase, whose subclasses' Category-marked properties become options. These options
 * are saved to XML grouped by category, loaded back by element name, reset from DefaultValue,
 * listed, hashed, cloned and shown in a PropertyGrid through OptionPropertyDescriptor. TestOptions
 * carries one case of each kind: a ShortName, an int array, a string without a default, a hidden
 * option, a read-only option, and Plain, which has no Category and is neither listed nor reset.
 * Each test gets a fresh temporary file that Dispose deletes, since xUnit disposes the instance
 * after every test. The last test drives SettingsDialog, whose OK and Apply buttons follow changes
 * made in its grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Orthogonal.TagCommon;
using Xunit;

namespace TagCommon.Tests
{
    public class TestOptions : XmlOptionBase
    {
        string name = "none";
        int count = 3;
        int[] sizes = new int[] { 1, 2 };
        string note = "note";
        bool secret;
        string version = "1.0";

        [Category("General"), DefaultValue("none"), ShortName("Nm")]
        public string Name { get { return name; } set { name = value; } }

        [Category("General"), DefaultValue(3)]
        public int Count { get { return count; } set { count = value; } }

        [Category("Lists")]
        public int[] Sizes { get { return sizes; } set { sizes = value; } }

        [Category("Lists")]
        public string Note { get { return note; } set { note = value; } }

        [Category("General"), Browsable(false), DefaultValue(false)]
        public bool Secret { get { return secret; } set { secret = value; } }

        [Category("Info"), ReadOnly(true)]
        public string Version { get { return version; } set { version = value; } }

        /// <summary>
        /// Without a Category attribute, GetOptions does not list this property and SetDefaults
        /// does not touch it.
        /// </summary>
        public int Plain { get; set; }
    }

    public class OptionTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates the empty file, so Save overwrites an existing file.
        /// </summary>
        string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void SaveWritesOptionsByCategoryAndLoadReadsThemBack()
        {
            TestOptions saved = new TestOptions();
            // The angle bracket checks escaping, and the null Note checks that null survives; the
            // hidden and read-only options are saved and loaded like the others.
            saved.Name = "x<y";
            saved.Count = 7;
            saved.Sizes = new int[] { 5, 6, 7 };
            saved.Note = null;
            saved.Secret = true;
            saved.Version = "2.0";
            saved.Save(file);

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            List<string> categories = new List<string>();
            // Categories come out sorted by name, not in the order the properties are declared.
            foreach (XmlNode cat in doc.SelectNodes("/options/categories/category"))
                categories.Add(cat.Attributes["name"].Value);
            Assert.Equal(new[] { "General", "Info", "Lists" }, categories);

            TestOptions loaded = new TestOptions();
            Assert.True(loaded.Load(file));
            Assert.Equal("x<y", loaded.Name);
            Assert.Equal(7, loaded.Count);
            Assert.Equal(new int[] { 5, 6, 7 }, loaded.Sizes);
            Assert.Null(loaded.Note);
            Assert.True(loaded.Secret);
            Assert.Equal("2.0", loaded.Version);

            // A missing file gives false instead of an exception.
            Assert.False(loaded.Load(file + ".missing"));
        }

        [Fact]
        public void LoadMatchesByNameAndSkipsUnknownOrMismatchedElements()
        {
            TestOptions o = new TestOptions();
            // Count sits in a category named Other yet is still read, so loading matches elements
            // by name only; Unknown is skipped, and the null item of the int array becomes 0.
            File.WriteAllText(file, "<options><categories><category name='Other'>" +
                "<Unknown>1</Unknown><Count>9</Count>" +
                "<Sizes length='3'><item>4</item><item null='True'/><item>6</item></Sizes>" +
                "</category></categories></options>");
            Assert.True(o.Load(file));
            Assert.Equal(9, o.Count);
            Assert.Equal(new int[] { 4, 0, 6 }, o.Sizes);

            // Sizes declares length 2 but holds one item, so the array is skipped and keeps 4, 0,
            // 6; Note with null='true' in lower case comes back as an empty string, not null.
            File.WriteAllText(file, "<options><categories><category name='Lists'>" +
                "<Sizes length='2'><item>1</item></Sizes><Note null='true'/>" +
                "</category></categories></options>");
            Assert.True(o.Load(file));
            Assert.Equal(new int[] { 4, 0, 6 }, o.Sizes);
            Assert.Equal(string.Empty, o.Note);

            File.WriteAllText(file, "<options><categories/></options>");
            // A file with no option elements gives false.
            Assert.False(o.Load(file));
        }

        [Fact]
        public void DefaultsListingHashCloneAndChangeEvent()
        {
            TestOptions o = new TestOptions();
            o.Name = "x";
            o.Count = 9;
            o.Secret = true;
            o.Note = "kept";
            o.Plain = 5;
            // Only options with a DefaultValue are reset; Note has none and keeps its value, as
            // does Plain.
            o.SetDefaults();
            Assert.Equal("none", o.Name);
            Assert.Equal(3, o.Count);
            Assert.False(o.Secret);
            Assert.Equal("kept", o.Note);
            Assert.Equal(5, o.Plain);

            // The first flag adds read-only options and the second adds hidden ones; with both
            // false, Version and Secret are missing. The keys are property names mapped to current
            // values.
            Dictionary<string, object> options = o.GetOptions(false, false);
            Assert.Equal(new[] { "Count", "Name", "Note", "Sizes" }, Sorted(options.Keys));
            Assert.Equal("none", options["Name"]);

            // The clone is a separate object with the same option values and hash; changing its
            // Count changes its hash and leaves the original at 3.
            int hash = o.GetHashCode();
            TestOptions copy = (TestOptions)o.Clone();
            Assert.NotSame(o, copy);
            Assert.Equal(hash, copy.GetHashCode());
            copy.Count = 4;
            Assert.NotEqual(hash, copy.GetHashCode());
            Assert.Equal(3, o.Count);

            object sender = null;
            o.OnOptionsChanged += delegate(object s, EventArgs e) { sender = s; };
            // SendChanged raises OnOptionsChanged with the sender it is given.
            o.SendChanged(this);
            Assert.Same(this, sender);
        }

        [Fact]
        public void ReadOnlyAndHiddenOptionsAreListedOnlyWhenAskedAndLeftOutOfTheHash()
        {
            TestOptions o = new TestOptions();
            Assert.Equal(new[] { "Count", "Name", "Note", "Sizes", "Version" }, Sorted(o.GetOptions(true, false).Keys));
            Assert.Equal(new[] { "Count", "Name", "Note", "Secret", "Sizes" }, Sorted(o.GetOptions(false, true).Keys));

            foreach (XmlOptionData data in o.GetXmlOptionData(true, true))
            {
                // Each XmlOptionData reports its flags and the DefaultValue as given, here the int
                // 3.
                Assert.Equal(data.name == "Version", data.readOnly);
                Assert.Equal(data.name == "Secret", data.hidden);
                if (data.name == "Count") Assert.Equal(3, data.defaultValue);
            }

            // Neither the hidden option nor the read-only one feeds the hash.
            int hash = o.GetHashCode();
            o.Secret = true;
            o.Version = "9";
            Assert.Equal(hash, o.GetHashCode());
        }

        [Fact]
        public void OptionDataSortsUncategorizedOptionsLastFromEitherSide()
        {
            XmlOptionData loose = new XmlOptionData();
            loose.name = "a";
            XmlOptionData general = new XmlOptionData();
            general.category = "General";
            general.name = "b";
            // An option without a category sorts after one with a category, whichever of the two
            // is compared to the other.
            Assert.True(loose.CompareTo(general) > 0);
            Assert.True(general.CompareTo(loose) < 0);
        }

        [Fact]
        public void PropertyGridDescriptorsShowShortNamesAndReachTheOptions()
        {
            TestOptions o = new TestOptions();
            // The options class supplies its own descriptors: DisplayName is the ShortName when
            // there is one and the property name otherwise, and GetValue and SetValue reach the
            // real property.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(o);

            Assert.IsType<OptionPropertyDescriptor>(props["Name"]);
            Assert.Equal("Nm", props["Name"].DisplayName);
            Assert.Equal("Count", props["Count"].DisplayName);
            props["Name"].SetValue(o, "typed");
            Assert.Equal("typed", o.Name);
            Assert.Equal("typed", props["Name"].GetValue(o));
            Assert.True(props["Version"].IsReadOnly);
            Assert.NotNull(props["Secret"]);
            // Filtering on Browsable(true), as a PropertyGrid does, removes the hidden option.
            Assert.Null(TypeDescriptor.GetProperties(o, new Attribute[] { BrowsableAttribute.Yes })["Secret"]);
        }

        [Fact]
        public void SettingsDialogEnablesOkAndApplyAfterAChangeAndRaisesSave()
        {
            TestOptions o = new TestOptions();
            o.Name = "x";
            o.Count = 9;
            using (SettingsDialog dlg = new SettingsDialog(o, null, "Settings"))
            {
                int saves = 0;
                dlg.OnSaveSettings += delegate { saves++; };
                // Show rather than ShowDialog, so the test keeps running; the controls are then
                // looked up by name.
                dlg.Show();
                Button ok = (Button)Find(dlg, "btnOK");
                Button apply = (Button)Find(dlg, "btnApply");
                PropertyGrid grid = (PropertyGrid)Find(dlg, "propGrid");
                // Both buttons stay disabled until something changes.
                Assert.False(ok.Enabled);
                Assert.False(apply.Enabled);

                // From the selected item the loop climbs to the grid's root, then walks the
                // categories and their items to select the one labelled Count.
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                foreach (GridItem category in root.GridItems)
                    foreach (GridItem item in category.GridItems)
                        if (item.Label == "Count") item.Select();
                // Resetting brings Count back to its DefaultValue 3, which counts as a change and
                // enables both buttons.
                grid.ResetSelectedProperty();
                Assert.Equal(3, o.Count);
                Assert.True(ok.Enabled);
                Assert.True(apply.Enabled);

                // Apply raises the save event once and disables OK until the next change.
                apply.PerformClick();
                Assert.Equal(1, saves);
                Assert.False(ok.Enabled);

                // The grid's first context-menu entry sets Name back to its default and again
                // counts as a change.
                grid.ContextMenuStrip.Items[0].PerformClick();
                Assert.Equal("none", o.Name);
                Assert.True(ok.Enabled);

                // OK raises the save event as well.
                ok.PerformClick();
                Assert.Equal(2, saves);
            }
        }

        /// <summary>
        /// Ordinal sorting gives a fixed order for comparing key sets.
        /// </summary>
        static string[] Sorted(IEnumerable<string> names)
        {
            List<string> list = new List<string>(names);
            list.Sort(StringComparer.Ordinal);
            return list.ToArray();
        }

        static Control Find(Control parent, string name)
        {
            // Searches nested controls too and takes the first match; a missing name throws.
            return parent.Controls.Find(name, true)[0];
        }
    }
}
