/*
 * A modal WinForms dialog that lets the user choose a measurement rules CSV file and the text
 * parameters holding the measurement rule id at instance and type level, then writes those choices
 * into the shared export configuration. The constructor builds the controls, shows the stored file
 * name and fills both dropdowns from the text parameters of the given elements and their types. A
 * browsed file is accepted only if MeasurementRulesData.LoadMeasurementRules returns a non-null
 * result; a MeasurementRuleException instead opens a window listing its errors. Save copies the
 * field and selections into the configuration and sets DialogResult to Yes, so callers must test
 * for Yes rather than OK; Cancel and Clear leave the configuration untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using AlviRia.Sigma.Integrations.Revit2026.ExportConfiguration;
using Form = System.Windows.Forms.Form;
using Panel = System.Windows.Forms.Panel;

namespace AlviRia.Sigma.Integrations.Revit2026.MeasurementRules
{

    public class MeasurementRulesConfiguration : Form
    {

        /// <summary>
        /// Owned by the caller and changed only in BtnSave_Click, so the caller sees the new values
        /// after the dialog closes.
        /// </summary>
        private readonly ExportConfiguration.ExportConfiguration _config;

        /// <summary>
        /// Unlike config it is not null-checked here; it is enumerated once, in PopulateDropdowns.
        /// </summary>
        private readonly IEnumerable<(Element, ElementType)> _data;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="config">The export configuration.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="System.ArgumentNullException">config</exception>
        internal MeasurementRulesConfiguration(ExportConfiguration.ExportConfiguration config, IEnumerable<(Element, ElementType)> data)
        {
            // Must run first, because both populate calls below use the controls it creates.
            InitializeComponent();

            _config = config ?? throw new ArgumentNullException(nameof(config));
            _data = data;

            // Setting the text fires FilenameTextfield_Changed, which enables Clear when a stored
            // file name exists.
            PopulateFilename();
            PopulateDropdowns();
        }

        private void PopulateDropdowns()
        {
            // Sorted sets drop duplicates across elements, so a name such as "Mark" found on many
            // elements is listed once.
            var instanceItems = new SortedSet<string>();
            var typeItems = new SortedSet<string>();

            // A blank first entry stands for "no parameter"; BtnReset_Click selects index 0 to
            // return to it.
            instanceParametersDropdown.Items.Add("");
            typeParametersDropdown.Items.Add("");

            foreach (var (elem, elemType) in _data)
            {
                foreach (Parameter p in elem.Parameters)
                {
                    // Only parameters whose data type is text are offered, since the rule id is
                    // read as a string.
                    if (p.Definition.GetDataType().IsOfForgeTypeId(SpecTypeId.String.Text))
                        instanceItems.Add(p.Definition.Name);
                }

                foreach (Parameter p in elemType.Parameters)
                {
                    if(p.Definition.GetDataType().IsOfForgeTypeId(SpecTypeId.String.Text))
                        typeItems.Add(p.Definition.Name);
                }
            }

            instanceParametersDropdown.Items.AddRange(instanceItems.ToArray());
            typeParametersDropdown.Items.AddRange(typeItems.ToArray());


            // The stored parameter choices are restored only when a rules file name is also
            // stored.
            if (!String.IsNullOrEmpty(_config.MeasurementRulesFileName))
            {
                instanceParametersDropdown.SelectedItem = _config.MeasurementRuleInstanceParameter;
                typeParametersDropdown.SelectedItem = _config.MeasurementRuleTypeParameter;
            }
        }

        /// <summary>
        /// Updates the current filename.
        /// </summary>
        private void PopulateFilename()
        {
            // A null stored name becomes an empty string, so the field never holds null.
            filenameTextfield.Text =
                String.IsNullOrEmpty(_config.MeasurementRulesFileName)
                    ? ""
                    : _config.MeasurementRulesFileName;
        }

        private void FilenameTextfield_Changed(object sender, EventArgs e)
        {
            // Clear is usable only while a file name is shown.
            btnReset.Enabled = !string.IsNullOrEmpty(filenameTextfield.Text);
        }

        /// <summary>
        /// Handles the opening of a file with neccessary checks that it's valid
        /// </summary>
        private void FileBroswerBtn_Click(object sender, EventArgs e)
        {
            // This is the WPF dialog, whose ShowDialog returns a nullable bool; that is why the
            // result is compared with true.
            var fileDialog = new Microsoft.Win32.OpenFileDialog();

            //If there already's a file selected, change the directory and filename
            if (!String.IsNullOrEmpty(_config.MeasurementRulesFileName))
            {
                // Opens the dialog at the current file so the user can pick it again or a file
                // next to it.
                fileDialog.InitialDirectory = Path.GetDirectoryName(_config.MeasurementRulesFileName);
                fileDialog.FileName = Path.GetFileName(_config.MeasurementRulesFileName);
            }

            fileDialog.Title = "Specify Measurement Rules excel file";
            fileDialog.CheckFileExists = true;
            fileDialog.AddExtension = true;
            fileDialog.DefaultExt = ".csv";
            fileDialog.Filter = "CSV UTF-8 (Comma delimited)(*.csv)|*.csv";

            //The file is only taken over if the measurement rules are succesfully loaded;
            //otherwise the errors found are shown.
            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    // The loaded rules serve only as a check and are discarded; the configuration
                    // itself is not changed until Save.
                    var UD = MeasurementRulesData.LoadMeasurementRules(fileDialog.FileName);

                    if (UD != null)
                    {
                        filenameTextfield.Text = fileDialog.FileName;
                    }
                }
                catch (MeasurementRuleException ex)
                {
                    // Only MeasurementRuleException is caught here; any other exception propagates
                    // out of the click handler.
                    using (var errorWindow = new MeasurementRuleExceptionWindow(ex.InternalErrors))
                    {
                        errorWindow.ShowDialog();
                        errorWindow.Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the configuration and then closes the window.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // An empty field is saved too, so Clear followed by Save removes the stored rules
            // file.
            _config.MeasurementRulesFileName= filenameTextfield.Text;

            // No selection is stored as an empty string, the same value as the blank entry.
            _config.MeasurementRuleInstanceParameter =
                instanceParametersDropdown.SelectedItem != null
                    ? instanceParametersDropdown.SelectedItem.ToString()
                    : "";

            _config.MeasurementRuleTypeParameter =
                typeParametersDropdown.SelectedItem != null
                    ? typeParametersDropdown.SelectedItem.ToString()
                    : "";

            // When the form is shown with ShowDialog, setting DialogResult closes it and returns
            // Yes to the caller.
            DialogResult = DialogResult.Yes;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void BtnReset_Click(object sender, EventArgs e)
        {
            filenameTextfield.Text = "";
            // Index 0 is the blank entry added in PopulateDropdowns, so both parameter choices are
            // cleared.
            instanceParametersDropdown.SelectedIndex = 0;
            typeParametersDropdown.SelectedIndex = 0;
        }

        private void DownloadSampleLink_LinkClicked(object sender,
                                                    LinkLabelLinkClickedEventArgs e)
        {
            // The sample is expected in a Data folder beside the add-in assembly.
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\MeasurementRulesSample.csv";

            //Opens the sample as read only, then restores its original attributes
            var File_Atributes = File.GetAttributes(path);

            // The sample is marked read-only while the shell opens it with its associated
            // application, then its earlier attributes are put back.
            File.SetAttributes(path, File_Atributes | FileAttributes.ReadOnly);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            File.SetAttributes(path, File_Atributes);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees designer components only on explicit disposal; base.Dispose then releases the
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnSave = new Button();
            btnCancel = new Button();
            lblSelect = new Label();
            label6 = new Label();
            pnlTop = new Panel();
            label5 = new Label();
            pnlMain = new Panel();
            downloadSampleLink = new LinkLabel();
            btnReset = new Button();
            groupBox2 = new GroupBox();
            textBox3 = new TextBox();
            typeParametersDropdown = new ComboBox();
            groupBox1 = new GroupBox();
            textBox2 = new TextBox();
            instanceParametersDropdown = new ComboBox();
            fileBrowserBtn = new Button();
            filenameTextfield = new TextBox();
            pnlLine = new Panel();
            pnlTop.SuspendLayout();
            pnlMain.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            //
            // btnSave
            //
            btnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnSave.Location = new System.Drawing.Point(295, 208);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(98, 23);
            btnSave.TabIndex = 2;
            btnSave.Text = "&Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += BtnSave_Click;
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(399, 208);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(98, 23);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            //
            // lblSelect
            //
            lblSelect.AutoSize = true;
            lblSelect.Location = new System.Drawing.Point(14, 20);
            lblSelect.Name = "lblSelect";
            lblSelect.Size = new System.Drawing.Size(114, 13);
            lblSelect.TabIndex = 6;
            lblSelect.Text = "Measurement rule file:";
            //
            // label6
            //
            label6.AutoSize = true;
            label6.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label6.Location = new System.Drawing.Point(14, 34);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(399, 13);
            label6.TabIndex = 1;
            label6.Text = "Measurement rules determine the quantities and units that are exported to Revit.";
            //
            // pnlTop
            //
            pnlTop.BackColor = System.Drawing.Color.White;
            pnlTop.Controls.Add(label6);
            pnlTop.Controls.Add(label5);
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Location = new System.Drawing.Point(0, 0);
            pnlTop.Name = "pnlTop";
            pnlTop.Size = new System.Drawing.Size(514, 65);
            pnlTop.TabIndex = 10;
            //
            // label5
            //
            label5.AutoSize = true;
            label5.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label5.Location = new System.Drawing.Point(14, 11);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(120, 13);
            label5.TabIndex = 0;
            label5.Text = "Measurement Rules";
            //
            // pnlMain
            //
            pnlMain.BackColor = System.Drawing.Color.White;
            pnlMain.Controls.Add(downloadSampleLink);
            pnlMain.Controls.Add(btnReset);
            pnlMain.Controls.Add(groupBox2);
            pnlMain.Controls.Add(groupBox1);
            pnlMain.Controls.Add(fileBrowserBtn);
            pnlMain.Controls.Add(filenameTextfield);
            pnlMain.Controls.Add(pnlLine);
            pnlMain.Controls.Add(lblSelect);
            pnlMain.Controls.Add(btnSave);
            pnlMain.Controls.Add(btnCancel);
            pnlMain.Dock = DockStyle.Fill;
            pnlMain.Location = new System.Drawing.Point(0, 65);
            pnlMain.Name = "pnlMain";
            pnlMain.Size = new System.Drawing.Size(514, 243);
            pnlMain.TabIndex = 11;
            //
            // downloadSampleLink
            //
            downloadSampleLink.AutoSize = true;
            downloadSampleLink.Location = new System.Drawing.Point(428, 42);
            downloadSampleLink.Name = "downloadSampleLink";
            downloadSampleLink.Size = new System.Drawing.Size(69, 13);
            downloadSampleLink.TabIndex = 27;
            downloadSampleLink.TabStop = true;
            downloadSampleLink.Text = "Open sample";
            downloadSampleLink.LinkClicked += DownloadSampleLink_LinkClicked;
            //
            // btnReset
            //
            btnReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnReset.Enabled = false;
            btnReset.Location = new System.Drawing.Point(17, 208);
            btnReset.Name = "btnReset";
            btnReset.Size = new System.Drawing.Size(98, 23);
            btnReset.TabIndex = 26;
            btnReset.Text = "&Clear";
            btnReset.UseVisualStyleBackColor = true;
            btnReset.Click += BtnReset_Click;
            //
            // groupBox2
            //
            groupBox2.Controls.Add(textBox3);
            groupBox2.Controls.Add(typeParametersDropdown);
            groupBox2.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            groupBox2.Location = new System.Drawing.Point(269, 65);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(228, 114);
            groupBox2.TabIndex = 24;
            groupBox2.TabStop = false;
            groupBox2.Text = "Type Parameter";
            //
            // textBox3
            //
            textBox3.BorderStyle = BorderStyle.None;
            textBox3.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textBox3.Location = new System.Drawing.Point(7, 22);
            textBox3.Multiline = true;
            textBox3.Name = "textBox3";
            textBox3.Size = new System.Drawing.Size(214, 39);
            textBox3.TabIndex = 1;
            textBox3.Text = "Select the parameter on object type level that the model use for the measurement rule id.";
            //
            // typeParametersDropdown
            //
            typeParametersDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
            typeParametersDropdown.FormattingEnabled = true;
            typeParametersDropdown.Location = new System.Drawing.Point(6, 77);
            typeParametersDropdown.Name = "typeParametersDropdown";
            typeParametersDropdown.Size = new System.Drawing.Size(215, 21);
            typeParametersDropdown.TabIndex = 0;
            //
            // groupBox1
            //
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(instanceParametersDropdown);
            groupBox1.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            groupBox1.Location = new System.Drawing.Point(17, 65);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(228, 114);
            groupBox1.TabIndex = 23;
            groupBox1.TabStop = false;
            groupBox1.Text = "Instance Parameter";
            //
            // textBox2
            //
            textBox2.BorderStyle = BorderStyle.None;
            textBox2.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            textBox2.Location = new System.Drawing.Point(7, 22);
            textBox2.Multiline = true;
            textBox2.Name = "textBox2";
            textBox2.Size = new System.Drawing.Size(214, 39);
            textBox2.TabIndex = 1;
            textBox2.Text = "Select the parameter on instance level that the model use for the measurement rule id.";
            //
            // instanceParametersDropdown
            //
            instanceParametersDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
            instanceParametersDropdown.FormattingEnabled = true;
            instanceParametersDropdown.Location = new System.Drawing.Point(7, 77);
            instanceParametersDropdown.Name = "instanceParametersDropdown";
            instanceParametersDropdown.Size = new System.Drawing.Size(215, 21);
            instanceParametersDropdown.TabIndex = 0;
            //
            // fileBrowserBtn
            //
            fileBrowserBtn.Location = new System.Drawing.Point(468, 14);
            fileBrowserBtn.Margin = new Padding(2);
            fileBrowserBtn.Name = "fileBrowserBtn";
            fileBrowserBtn.Size = new System.Drawing.Size(29, 24);
            fileBrowserBtn.TabIndex = 22;
            fileBrowserBtn.Text = "...";
            fileBrowserBtn.UseVisualStyleBackColor = true;
            fileBrowserBtn.Click += FileBroswerBtn_Click;
            //
            // filenameTextfield
            //
            filenameTextfield.Location = new System.Drawing.Point(133, 16);
            filenameTextfield.Margin = new Padding(2);
            filenameTextfield.Name = "filenameTextfield";
            filenameTextfield.ReadOnly = true;
            filenameTextfield.Size = new System.Drawing.Size(331, 21);
            filenameTextfield.TabIndex = 21;
            filenameTextfield.TextChanged += FilenameTextfield_Changed;

            //
            // pnlLine
            //
            pnlLine.BorderStyle = BorderStyle.Fixed3D;
            pnlLine.Dock = DockStyle.Top;
            pnlLine.Location = new System.Drawing.Point(0, 0);
            pnlLine.Name = "pnlLine";
            pnlLine.Size = new System.Drawing.Size(514, 4);
            pnlLine.TabIndex = 20;
            //
            // MeasurementRulesConfiguration
            //
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoSize = true;
            BackColor = System.Drawing.SystemColors.Menu;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(514, 308);
            Controls.Add(pnlMain);
            Controls.Add(pnlTop);
            Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MeasurementRulesConfiguration";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Measurement rules configuration";
            pnlTop.ResumeLayout(false);
            pnlTop.PerformLayout();
            pnlMain.ResumeLayout(false);
            pnlMain.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Not assigned in the designer code, so it stays null and Dispose skips it.
        /// </summary>
        private IContainer components;
        private Button btnSave;
        private Button btnCancel;
        private Label lblSelect;
        private Label label6;
        private Panel pnlTop;
        private Label label5;
        private Panel pnlMain;
        private Panel pnlLine;
        private TextBox filenameTextfield;
        private Button fileBrowserBtn;
        private GroupBox groupBox2;
        private TextBox textBox3;
        private ComboBox typeParametersDropdown;
        private GroupBox groupBox1;
        private TextBox textBox2;
        private ComboBox instanceParametersDropdown;
        private Button btnReset;
        private LinkLabel downloadSampleLink;

        #endregion
    }
}
