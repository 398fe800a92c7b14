/*
 * Keeps a window caption and two gradient colours as options in an XML file in the program's base
 * directory, and shows a log list over a gradient panel. The form's constructor gives each command
 * name a menu item and a toolbar button and registers both with one CommandProvider, so either
 * raises the same Command event, handled in commands_Command. Log entries from the LogSink are
 * split into line items and appended to the list. Settings are loaded once at start, edited in a
 * SettingsDialog, written back when the dialog raises its save event, and then pushed again to the
 * caption and the panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ALTATEC.Common;
using Orthogonal.TagCommon;

namespace TagCommonExample
{
    /// <summary>
    /// The example's options, kept in an XML file beside the program.
    /// </summary>
    public class ExampleSettings : XmlOptionBase
    {
        private string windowTitle;
        private Color topColor;
        private Color bottomColor;

        public ExampleSettings()
        {
            // SetDefaults gives each property that carries a DefaultValue attribute that value, so
            // a fresh instance already holds the caption and colours named below before any file
            // is read.
            SetDefaults();
        }

        /// <summary>
        /// Category groups the option both in the settings grid and in the saved XML; ShortName is
        /// the label the grid shows, here Title instead of WindowTitle.
        /// </summary>
        [Category("Window"), DefaultValue("TagCommon Example"), ShortName("Title")]
        [Description("The text in the window's caption.")]
        public string WindowTitle
        {
            get { return windowTitle; }
            set { windowTitle = value; }
        }

        /// <summary>
        /// The type-and-string form of DefaultValue turns the colour name into a Color through the
        /// type's converter, and SetDefaults then uses that Color.
        /// </summary>
        [Category("Colours"), DefaultValue(typeof(Color), "LightSteelBlue")]
        public Color TopColor
        {
            get { return topColor; }
            set { topColor = value; }
        }

        [Category("Colours"), DefaultValue(typeof(Color), "MidnightBlue")]
        public Color BottomColor
        {
            get { return bottomColor; }
            set { bottomColor = value; }
        }
    }

    /// <summary>
    /// Main window: a gradient behind a log list, with a menu and a toolbar routed to commands.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Built from the application base directory rather than the current directory, so the same
        /// file is read and written whatever folder the program is started from.
        /// </summary>
        private string settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExampleSettings.xml");
        private ExampleSettings settings = new ExampleSettings();
        private LogSink log = new LogSink();
        private CommandProvider commands = new CommandProvider();
        private GradientPanel panel = new GradientPanel();
        private ListBox list = new ListBox();

        public MainForm()
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            ToolStrip toolbar = new ToolStrip();
            menu.Items.Add(fileMenu);
            // These strings are also the case labels in commands_Command, so a name added or
            // changed here needs the matching case there, or its clicks are only logged.
            foreach (string name in new string[] { "Settings", "Clear", "Exit" })
            {
                ToolStripMenuItem item = new ToolStripMenuItem(name);
                SizableToolButton button = new SizableToolButton();
                button.Text = name;
                fileMenu.DropDownItems.Add(item);
                toolbar.Items.Add(button);
                commands.SetCommandName(item, name);
                commands.SetCommandName(button, name);
            }
            commands.Command += new CommandEventHandler(commands_Command);

            panel.Dock = DockStyle.Fill;
            panel.Padding = new Padding(16);
            list.Dock = DockStyle.Fill;
            list.IntegralHeight = false;
            panel.Controls.Add(list);
            // Docked controls are laid out from the last added to the first, so the menu takes the
            // top edge, the toolbar goes under it and the filled panel gets what is left.
            this.Controls.Add(panel);
            this.Controls.Add(toolbar);
            this.Controls.Add(menu);
            this.MainMenuStrip = menu;
            this.ClientSize = new Size(560, 360);

            // Subscribed before Load so the line reporting a loaded file already reaches the list.
            log.OnLog += new LogSinkEventHandler(log_OnLog);
            // Load gives false when there is no file, as on a first run; the defaults then stay,
            // and ApplySettings runs in both cases.
            if (settings.Load(settingsPath))
                log.Info(this, "Loaded settings from {0}", settingsPath);
            ApplySettings();
        }

        private void log_OnLog(object sender, LogSinkEventArgs e)
        {
            foreach (LogLineItem item in LogSinkEventArgs.ExpandToLines(sender, e))
                list.Items.Add(item);
        }

        private void commands_Command(object sender, CommandEventArgs e)
        {
            log.Info(this, "Command {0}", e.CommandName);
            switch (e.CommandName)
            {
                case "Settings":
                    // The dialog edits this settings object itself; the save handler is attached
                    // before the modal ShowDialog, and the using block disposes the dialog once it
                    // closes.
                    using (SettingsDialog dlg = new SettingsDialog(settings, this.Icon, "Settings"))
                    {
                        dlg.OnSaveSettings += new EventHandler(dlg_OnSaveSettings);
                        dlg.ShowDialog(this);
                    }
                    break;
                case "Clear":
                    list.Items.Clear();
                    break;
                case "Exit":
                    Close();
                    break;
            }
        }

        private void dlg_OnSaveSettings(object sender, EventArgs e)
        {
            // Writes first, then logs with the settings object as sender, then reapplies so the
            // caption and gradient show the saved values.
            settings.Save(settingsPath);
            log.Info(settings, "Saved settings to {0}", settingsPath);
            ApplySettings();
        }

        private void ApplySettings()
        {
            this.Text = settings.WindowTitle;
            panel.InitialColor = settings.TopColor;
            panel.FinalColor = settings.BottomColor;
        }

        /// <summary>
        /// Windows Forms needs the UI thread in a single-threaded apartment for dialogs, the
        /// clipboard and drag and drop.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
