/*
 * Shows an XmlOptionBase in a property grid and enables OK and Apply only while the object's hash
 * differs from a stored baseline. The form does no saving itself: OK and Apply raise
 * OnSaveSettings for the owner to handle. Apply then takes a new baseline. A context menu on the
 * grid resets the object to its defaults.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Orthogonal.TagCommon
{
    public class SettingsDialog : Form
    {
        private IContainer components;
        private Panel panelBtns;
        private Button btnOK;
        private Button btnApply;
        private Button btnCancel;
        private Panel panelSetBack;
        private PropertyGrid propGrid;
        private ContextMenuStrip menuProps;
        private ToolStripMenuItem menuRestoredef;
        private TabControl tabctlSet;
        private TabPage tabpageSettings;
        public event EventHandler OnSaveSettings;
        /// <summary>
        /// The grid edits this object in place and the form keeps no copy, so Cancel does not undo
        /// edits already made.
        /// </summary>
        private XmlOptionBase settings;
        private int     loadHash;   // reset when apply

        public SettingsDialog(XmlOptionBase settings, System.Drawing.Icon icon, string title)
        {
            this.settings = settings;
            InitializeComponent();
            Icon = icon;
            this.Text = title;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            propGrid.SelectedObject = settings;
            // The baseline is taken after binding, so the dialog opens with OK and Apply disabled.
            loadHash = CalcHash();
            SetControls();
        }

        private void propGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            SetControls();
        }

        private int CalcHash()
        {
            return settings.GetHashCode();
        }

        private void SetControls()
        {
            bool enable = (loadHash != CalcHash());

            btnOK.Enabled = enable;
            btnApply.Enabled = enable;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The form closes through the button's DialogResult of OK, which is set in
            // InitializeComponent.
            if (OnSaveSettings != null) OnSaveSettings(this, new EventArgs());
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            if (OnSaveSettings != null) OnSaveSettings(this, new EventArgs());
            loadHash = CalcHash();
            SetControls();
        }

        private void menuRestoredef_Click(object sender, EventArgs e)
        {
            settings.SetDefaults();
            // Assigning the same object again makes the grid reread the values that SetDefaults
            // changed.
            propGrid.SelectedObject = settings;
            SetControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelBtns = new System.Windows.Forms.Panel();
            this.btnApply = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.panelSetBack = new System.Windows.Forms.Panel();
            this.tabctlSet = new System.Windows.Forms.TabControl();
            this.tabpageSettings = new System.Windows.Forms.TabPage();
            this.propGrid = new System.Windows.Forms.PropertyGrid();
            this.menuProps = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuRestoredef = new System.Windows.Forms.ToolStripMenuItem();
            this.panelBtns.SuspendLayout();
            this.panelSetBack.SuspendLayout();
            this.tabctlSet.SuspendLayout();
            this.tabpageSettings.SuspendLayout();
            this.menuProps.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelBtns
            // 
            this.panelBtns.Controls.Add(this.btnApply);
            this.panelBtns.Controls.Add(this.btnCancel);
            this.panelBtns.Controls.Add(this.btnOK);
            this.panelBtns.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBtns.Location = new System.Drawing.Point(0, 349);
            this.panelBtns.Name = "panelBtns";
            this.panelBtns.Size = new System.Drawing.Size(439, 33);
            this.panelBtns.TabIndex = 1;
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.Location = new System.Drawing.Point(367, 4);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(65, 25);
            this.btnApply.TabIndex = 2;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(297, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(65, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(227, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(65, 25);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // panelSetBack
            // 
            this.panelSetBack.Controls.Add(this.tabctlSet);
            this.panelSetBack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSetBack.Location = new System.Drawing.Point(0, 0);
            this.panelSetBack.Name = "panelSetBack";
            this.panelSetBack.Size = new System.Drawing.Size(439, 349);
            this.panelSetBack.TabIndex = 0;
            // 
            // tabctlSet
            // 
            this.tabctlSet.Controls.Add(this.tabpageSettings);
            this.tabctlSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabctlSet.Location = new System.Drawing.Point(0, 0);
            this.tabctlSet.Name = "tabctlSet";
            this.tabctlSet.SelectedIndex = 0;
            this.tabctlSet.Size = new System.Drawing.Size(439, 349);
            this.tabctlSet.TabIndex = 1;
            // 
            // tabpageSettings
            // 
            this.tabpageSettings.Controls.Add(this.propGrid);
            this.tabpageSettings.Location = new System.Drawing.Point(4, 22);
            this.tabpageSettings.Name = "tabpageSettings";
            this.tabpageSettings.Size = new System.Drawing.Size(431, 323);
            this.tabpageSettings.TabIndex = 0;
            this.tabpageSettings.Text = "Settings";
            this.tabpageSettings.UseVisualStyleBackColor = true;
            // 
            // propGrid
            // 
            this.propGrid.ContextMenuStrip = this.menuProps;
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.Location = new System.Drawing.Point(0, 0);
            this.propGrid.Name = "propGrid";
            this.propGrid.Size = new System.Drawing.Size(431, 323);
            this.propGrid.TabIndex = 0;
            this.propGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propGrid_PropertyValueChanged);
            // 
            // menuProps
            // 
            this.menuProps.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuRestoredef});
            this.menuProps.Name = "menuProps";
            this.menuProps.Size = new System.Drawing.Size(156, 26);
            // 
            // menuRestoredef
            // 
            this.menuRestoredef.Name = "menuRestoredef";
            this.menuRestoredef.Size = new System.Drawing.Size(155, 22);
            this.menuRestoredef.Text = "&Restore Defaults";
            this.menuRestoredef.Click += new System.EventHandler(this.menuRestoredef_Click);
            // 
            // SettingsDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(439, 382);
            this.Controls.Add(this.panelSetBack);
            this.Controls.Add(this.panelBtns);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(375, 350);
            this.Name = "SettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SettingsDialog";
            this.panelBtns.ResumeLayout(false);
            this.panelSetBack.ResumeLayout(false);
            this.tabctlSet.ResumeLayout(false);
            this.tabpageSettings.ResumeLayout(false);
            this.menuProps.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
