/*
 * Sign-in dialog: Login (or Enter, as the AcceptButton) passes the typed username and password to
 * the first open MainForm's Login. On success the dialog closes, and otherwise it shows the
 * exception's message in labelError.
 */
namespace SupportPanel
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    public class FormLogin : Form
    {
        private Label labelUsername;
        private TextBox textBoxUsername;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Button buttonLogin;
        private Label labelError;

        public FormLogin()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelUsername = new Label();
            this.textBoxUsername = new TextBox();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.buttonLogin = new Button();
            this.labelError = new Label();
            base.SuspendLayout();
            this.labelUsername.AutoSize = true;
            this.labelUsername.Location = new System.Drawing.Point(24, 23);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.TabIndex = 0;
            this.labelUsername.Text = "Username:";
            this.textBoxUsername.Location = new System.Drawing.Point(180, 20);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(260, 31);
            this.textBoxUsername.TabIndex = 1;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(24, 68);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.TabIndex = 2;
            this.labelPassword.Text = "Password:";
            this.textBoxPassword.Location = new System.Drawing.Point(180, 65);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(260, 31);
            this.textBoxPassword.TabIndex = 3;
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.buttonLogin.Location = new System.Drawing.Point(290, 112);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(150, 44);
            this.buttonLogin.TabIndex = 4;
            this.buttonLogin.Text = "Login";
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new EventHandler(this.buttonLogin_Click);
            this.labelError.Location = new System.Drawing.Point(24, 168);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(416, 60);
            this.labelError.TabIndex = 5;
            base.AcceptButton = this.buttonLogin;
            base.AutoScaleDimensions = new System.Drawing.SizeF(12f, 25f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 240);
            base.Controls.Add(this.labelError);
            base.Controls.Add(this.buttonLogin);
            base.Controls.Add(this.textBoxPassword);
            base.Controls.Add(this.labelPassword);
            base.Controls.Add(this.textBoxUsername);
            base.Controls.Add(this.labelUsername);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FormLogin";
            this.Text = "Login";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // With no MainForm open, First throws, and its message is shown just like a
                // refused login.
                Application.OpenForms.OfType<MainForm>().First().Login(this.textBoxUsername.Text, this.textBoxPassword.Text);
                base.Close();
            }
            catch (Exception exception)
            {
                this.labelError.Text = exception.Message;
            }
        }
    }
}
