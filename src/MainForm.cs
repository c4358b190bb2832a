/*
 * Windows Forms dashboard that signs in to an M2Web account, lists the devices reachable through
 * the M2Web server, and shows and changes tag values on the selected one. Login puts the account
 * credentials on the shared m2web object, loads the devices and fills the combo box. Choosing an
 * entry sets theEwon, applies device credentials from the application settings, loads its info and
 * refreshes the dashboard. The two toggle buttons read a tag, write a new value, wait half a
 * second and refresh, and they do nothing until a device is selected.
 */
namespace SupportPanel
{
    using M2WebLibrary;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    public class MainForm : Form
    {
        private IContainer components;
        private LinkLabel linkLogin;
        private Label label1;
        private ComboBox comboboxEwons;
        private Label labelEwonInfo;
        private Label labelTags;
        private Button buttonReadTags;
        private Label labelAutoMode;
        private Label labelRed;
        private Button buttonToggleMode;
        private Button buttonLight;
        private Label labelLight;
        private Label labelYellow;
        private Label labelBlue;
        private Label labelBottom;
        /// <summary>
        /// Shared account session: Login sets its credentials and device list, and the combo box
        /// items come from it.
        /// </summary>
        private M2Web m2web = new M2Web() { Talk2MDevId = "YOUR-TALK2M-DEVELOPER-ID", AccountName = "synomex" };
        /// <summary>
        /// Null until a combo box entry is chosen; the toggle handlers return early while it is
        /// null.
        /// </summary>
        private Ewon theEwon;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.linkLogin = new LinkLabel();
            this.label1 = new Label();
            this.comboboxEwons = new ComboBox();
            this.labelEwonInfo = new Label();
            this.labelTags = new Label();
            this.buttonReadTags = new Button();
            this.labelAutoMode = new Label();
            this.labelRed = new Label();
            this.buttonToggleMode = new Button();
            this.buttonLight = new Button();
            this.labelLight = new Label();
            this.labelYellow = new Label();
            this.labelBlue = new Label();
            this.labelBottom = new Label();
            base.SuspendLayout();
            this.linkLogin.AutoSize = true;
            this.linkLogin.Location = new System.Drawing.Point(0x270, 0x17);
            this.linkLogin.Margin = new Padding(6, 0, 6, 0);
            this.linkLogin.Name = "linkLogin";
            this.linkLogin.Size = new System.Drawing.Size(0x41, 0x19);
            this.linkLogin.TabIndex = 0;
            this.linkLogin.TabStop = true;
            this.linkLogin.Text = "Login";
            this.linkLogin.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLogin_LinkClicked);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0x18, 0x17);
            this.label1.Margin = new Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0xc3, 0x19);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select your eWON:";
            this.comboboxEwons.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboboxEwons.FormattingEnabled = true;
            this.comboboxEwons.Location = new System.Drawing.Point(0xec, 0x11);
            this.comboboxEwons.Margin = new Padding(6);
            this.comboboxEwons.Name = "comboboxEwons";
            this.comboboxEwons.Size = new System.Drawing.Size(0x174, 0x21);
            this.comboboxEwons.TabIndex = 2;
            this.comboboxEwons.SelectedIndexChanged += new EventHandler(this.comboboxEwons_SelectedIndexChanged);
            this.labelEwonInfo.AutoSize = true;
            this.labelEwonInfo.Location = new System.Drawing.Point(0x18, 0x5e);
            this.labelEwonInfo.Margin = new Padding(6, 0, 6, 0);
            this.labelEwonInfo.Name = "labelEwonInfo";
            this.labelEwonInfo.Size = new System.Drawing.Size(0x155, 0x19);
            this.labelEwonInfo.TabIndex = 3;
            this.labelEwonInfo.Text = "eWON Info:  <No eWON selected>";
            this.labelTags.BorderStyle = BorderStyle.FixedSingle;
            this.labelTags.Location = new System.Drawing.Point(0x132, 210);
            this.labelTags.Margin = new Padding(6, 0, 6, 0);
            this.labelTags.Name = "labelTags";
            this.labelTags.Size = new System.Drawing.Size(0x130, 190);
            this.labelTags.TabIndex = 4;
            this.labelTags.Text = "Tags values come here";
            this.buttonReadTags.Location = new System.Drawing.Point(0x132, 0x94);
            this.buttonReadTags.Margin = new Padding(6);
            this.buttonReadTags.Name = "buttonReadTags";
            this.buttonReadTags.Size = new System.Drawing.Size(150, 0x2c);
            this.buttonReadTags.TabIndex = 5;
            this.buttonReadTags.Text = "Read Tags";
            this.buttonReadTags.UseVisualStyleBackColor = true;
            this.buttonReadTags.Click += new EventHandler(this.buttonReadTags_Click);
            this.labelAutoMode.AutoSize = true;
            this.labelAutoMode.Location = new System.Drawing.Point(30, 0xa7);
            this.labelAutoMode.Margin = new Padding(6, 0, 6, 0);
            this.labelAutoMode.Name = "labelAutoMode";
            this.labelAutoMode.Size = new System.Drawing.Size(0x66, 0x19);
            this.labelAutoMode.TabIndex = 6;
            this.labelAutoMode.Text = "Mode = ?";
            this.labelRed.AutoSize = true;
            this.labelRed.Location = new System.Drawing.Point(30, 210);
            this.labelRed.Margin = new Padding(6, 0, 6, 0);
            this.labelRed.Name = "labelRed";
            this.labelRed.Size = new System.Drawing.Size(0x69, 0x19);
            this.labelRed.TabIndex = 7;
            this.labelRed.Text = "# Red = ?";
            this.buttonToggleMode.Location = new System.Drawing.Point(0x24, 0x1db);
            this.buttonToggleMode.Margin = new Padding(6);
            this.buttonToggleMode.Name = "buttonToggleMode";
            this.buttonToggleMode.Size = new System.Drawing.Size(0x110, 0x2c);
            this.buttonToggleMode.TabIndex = 11;
            this.buttonToggleMode.Text = "Toggle Auto Mode";
            this.buttonToggleMode.UseVisualStyleBackColor = true;
            this.buttonToggleMode.Click += new EventHandler(this.buttonToggleMode_Click);
            this.buttonLight.Location = new System.Drawing.Point(340, 0x1db);
            this.buttonLight.Margin = new Padding(6);
            this.buttonLight.Name = "buttonLight";
            this.buttonLight.Size = new System.Drawing.Size(0x110, 0x2c);
            this.buttonLight.TabIndex = 13;
            this.buttonLight.Text = "Toggle Light";
            this.buttonLight.UseVisualStyleBackColor = true;
            this.buttonLight.Click += new EventHandler(this.buttonLight_Click);
            this.labelLight.AutoSize = true;
            this.labelLight.Location = new System.Drawing.Point(0x24, 0x19f);
            this.labelLight.Margin = new Padding(6, 0, 6, 0);
            this.labelLight.Name = "labelLight";
            this.labelLight.Size = new System.Drawing.Size(0x5f, 0x19);
            this.labelLight.TabIndex = 12;
            this.labelLight.Text = "Light = ?";
            this.labelYellow.AutoSize = true;
            this.labelYellow.Location = new System.Drawing.Point(30, 0xfe);
            this.labelYellow.Margin = new Padding(6, 0, 6, 0);
            this.labelYellow.Name = "labelYellow";
            this.labelYellow.Size = new System.Drawing.Size(0x82, 0x19);
            this.labelYellow.TabIndex = 0x10;
            this.labelYellow.Text = "# Yellow = ?";
            this.labelBlue.AutoSize = true;
            this.labelBlue.Location = new System.Drawing.Point(30, 300);
            this.labelBlue.Margin = new Padding(6, 0, 6, 0);
            this.labelBlue.Name = "labelBlue";
            this.labelBlue.Size = new System.Drawing.Size(0x6d, 0x19);
            this.labelBlue.TabIndex = 0x11;
            this.labelBlue.Text = "# Blue = ?";
            this.labelBottom.AutoSize = true;
            this.labelBottom.Location = new System.Drawing.Point(30, 0x154);
            this.labelBottom.Margin = new Padding(6, 0, 6, 0);
            this.labelBottom.Name = "labelBottom";
            this.labelBottom.Size = new System.Drawing.Size(0x85, 0x19);
            this.labelBottom.TabIndex = 0x12;
            this.labelBottom.Text = "# Bottom = ?";
            base.AutoScaleDimensions = new System.Drawing.SizeF(12f, 25f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0x2ca, 0x220);
            base.Controls.Add(this.labelBottom);
            base.Controls.Add(this.labelBlue);
            base.Controls.Add(this.labelYellow);
            base.Controls.Add(this.buttonLight);
            base.Controls.Add(this.labelLight);
            base.Controls.Add(this.buttonToggleMode);
            base.Controls.Add(this.labelRed);
            base.Controls.Add(this.labelAutoMode);
            base.Controls.Add(this.buttonReadTags);
            base.Controls.Add(this.labelTags);
            base.Controls.Add(this.labelEwonInfo);
            base.Controls.Add(this.comboboxEwons);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.linkLogin);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(6);
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "M2Web API Sample Dashboard";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public void Login(string username, string password)
        {
            this.m2web.Username = username;
            this.m2web.Password = password;
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            this.m2web.LoadEwons();
            // Only devices reachable through the M2Web server are listed.
            this.comboboxEwons.Items.Clear();
            // The items are Ewon objects themselves, so SelectedItem can be cast straight back in
            // the selection handler.
            this.comboboxEwons.Items.AddRange(this.m2web.Ewons.Where<Ewon>(ewon => ewon.Status == EwonStatus.ConnectedM2WebServer).ToArray<Ewon>());
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void comboboxEwons_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.theEwon = (Ewon)this.comboboxEwons.SelectedItem;
            // Device login comes from the application settings, not from the account credentials
            // entered in Login.
            this.theEwon.Username = Properties.Settings.Default.ewonUsername;
            this.theEwon.Password = Properties.Settings.Default.ewonPassword;
            try
            {
                // If LoadInfo throws, the error goes into the info label and the dashboard is not
                // refreshed.
                this.theEwon.LoadInfo();
                this.labelEwonInfo.Text = "eWON " + this.theEwon.Name + ": " + this.theEwon.SerialNumber + " - Firmware = " + this.theEwon.FirmwareCodeName;
                this.UpdateDashboard();
            }
            catch (Exception exception)
            {
                this.labelEwonInfo.Text = "Error reading eWON info: " + exception.Message;
                return;
            }
        }

        public MainForm()
        {
            this.InitializeComponent();
        }

        private void linkLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            new FormLogin().ShowDialog();
        }

        private void UpdateDashboard()
        {
            try
            {
                // All six tags are fetched in one call and then picked by position: 0 is blue, 1
                // red, 2 yellow, 3 bottom, 4 light and 5 auto. The result must come back in the
                // requested order; fewer than six entries throw, which lands in the catch below.
                Tag[] tags = this.theEwon.ReadTags(new string[] { "Rail_A_Cmpt_B", "Rail_A_Cmpt_C", "Rail_A_Cmpt_D", "Rail_E_Cmpt_E", "a15_led1", "auto" }).ToArray<Tag>();
                this.labelTags.Text = string.Join(Environment.NewLine, (from tag in tags
                                                                         select tag.Name + " = " + tag.Value).ToArray<string>());
                Tag blueTag = tags[0];
                Tag redTag = tags[1];
                Tag yellowTag = tags[2];
                Tag bottomTag = tags[3];
                Tag lightTag = tags[4];
                Tag autoTag = tags[5];
                this.labelAutoMode.Text = autoTag.BoolValue ? "Mode = Auto" : "Mode = Manual";
                this.labelLight.Text = lightTag.BoolValue ? "Light = ON" : "Light = OFF";
                this.labelRed.Text = string.Format("# Red = {0}", redTag.Value);
                this.labelYellow.Text = string.Format("# Yellow = {0}", yellowTag.Value);
                this.labelBlue.Text = string.Format("# Blue = {0}", blueTag.Value);
                this.labelBottom.Text = string.Format("# Bottom = {0}", bottomTag.Value);
            }
            catch (Exception exception)
            {
                // Reached on any failure, including Read Tags pressed before any selection, where
                // theEwon is null. The mode, light and count labels keep their previous text.
                this.labelTags.Text = "Failed to read tags:\n\n" + exception.Message;
                return;
            }
        }

        private void buttonReadTags_Click(object sender, EventArgs e)
        {
            this.UpdateDashboard();
        }

        private void buttonToggleMode_Click(object sender, EventArgs e)
        {
            if (this.theEwon == null)
            {
                return;
            }
            try
            {
                bool autoMode = this.theEwon.ReadTag("auto").BoolValue;
                // The auto tag is not written directly: when auto is true, bt_Manu is set to true,
                // otherwise bt_Auto is, so the device switches the mode itself.
                this.theEwon.WriteTag(autoMode ? "bt_Manu" : "bt_Auto", true);
            }
            catch (Exception exception)
            {
                this.labelTags.Text = "Failed to toggle the mode:\n\n" + exception.Message;
                return;
            }
            // Blocks the UI thread for 500 ms before re-reading, so the refreshed labels show the
            // state after the write.
            Thread.Sleep(500);
            this.UpdateDashboard();
        }

        private void buttonLight_Click(object sender, EventArgs e)
        {
            if (this.theEwon == null)
            {
                return;
            }
            try
            {
                bool lightOn = this.theEwon.ReadTag("a15_led1").BoolValue;
                // Unlike the mode toggle, the light tag is written directly with the inverse of
                // the value just read.
                this.theEwon.WriteTag("a15_led1", !lightOn);
            }
            catch (Exception exception)
            {
                this.labelTags.Text = "Failed to toggle the light:\n\n" + exception.Message;
                return;
            }
            Thread.Sleep(500);
            this.UpdateDashboard();
        }
    }
}
