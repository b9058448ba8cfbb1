/*
 * Password dialog whose only logic is the OK handler. The typed text goes into a one-element array
 * and is checked with Program.IsInArgs against Program._adminPass, so it passes exactly when the
 * same text on the command line would.
 */
using System;
using System.Windows.Forms;

namespace SoltaVio
{
    /// <summary>
    /// Asks for the administrator word, the one Program accepts on the command line, compared the
    /// same way. A match raises SetAdminModeEvent and closes; a wrong or empty word says so.
    /// </summary>
    public class FormAdmin : Form
    {
        public event SetAdminMode SetAdminModeEvent;

        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelWrongPassword;
        private Button buttonOK;

        public FormAdmin()
        {
            this.InitializeComponent();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // On a miss the dialog stays open, and the text is selected so the next attempt
            // replaces it.
            if (!Program.IsInArgs(new string[] { this.textBoxPassword.Text }, Program._adminPass))
            {
                this.labelWrongPassword.Visible = true;
                this.textBoxPassword.SelectAll();
                return;
            }
            // With no subscriber, a match only closes the dialog and sets nothing.
            if (SetAdminModeEvent != null)
            {
                SetAdminModeEvent();
            }
            this.Close();
        }

        private void InitializeComponent()
        {
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelWrongPassword = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPassword
            // 
            this.labelPassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPassword.Location = new System.Drawing.Point(12, 15);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(100, 23);
            this.labelPassword.TabIndex = 0;
            this.labelPassword.Text = "Password";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.textBoxPassword.Location = new System.Drawing.Point(118, 12);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(180, 23);
            this.textBoxPassword.TabIndex = 1;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelWrongPassword
            // 
            this.labelWrongPassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold);
            this.labelWrongPassword.ForeColor = System.Drawing.Color.Red;
            this.labelWrongPassword.Location = new System.Drawing.Point(12, 50);
            this.labelWrongPassword.Name = "labelWrongPassword";
            this.labelWrongPassword.Size = new System.Drawing.Size(190, 23);
            this.labelWrongPassword.TabIndex = 3;
            this.labelWrongPassword.Text = "Wrong password";
            this.labelWrongPassword.Visible = false;
            // 
            // buttonOK
            // 
            this.buttonOK.BackColor = System.Drawing.Color.GhostWhite;
            this.buttonOK.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(208, 45);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(90, 30);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = false;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // FormAdmin
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Lavender;
            this.ClientSize = new System.Drawing.Size(310, 87);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelWrongPassword);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAdmin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Administrator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
