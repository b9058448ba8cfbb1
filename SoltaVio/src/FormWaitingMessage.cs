/*
 * Message box whose OK button is gated by a predicate the caller supplies. InitializeComponent
 * enables a WinForms timer with a 1000 ms interval, so polling starts as soon as the form is
 * built. OK carries DialogResult.OK, so clicking it ends a dialog shown with ShowDialog and
 * returns OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SoltaVio
{
    /// <summary>
    /// Shows a message while the user waits. OK stays disabled until EnableOKButtonDecisionEvent
    /// answers true, asked again on every tick of the timer; OK then closes the dialog.
    /// </summary>
    public class FormWaitingMessage : Form
    {
        public delegate bool EnableOKButtonDecisionDelegate();
        public event EnableOKButtonDecisionDelegate EnableOKButtonDecisionEvent;

        private IContainer components;
        private Label labelMessage;
        private Button buttonOK;
        private Timer timerDecision;

        public FormWaitingMessage(string message)
        {
            this.InitializeComponent();
            this.labelMessage.Text = message;
        }

        /// <summary>
        /// With no subscriber the button never enables. The first true answer stops the timer, so
        /// the predicate is not asked again and OK stays enabled.
        /// </summary>
        private void timerDecision_Tick(object sender, EventArgs e)
        {
            if (EnableOKButtonDecisionEvent != null && EnableOKButtonDecisionEvent())
            {
                this.timerDecision.Stop();
                this.buttonOK.Enabled = true;
            }
        }

        /// <summary>
        /// The timer was created in the components container, so disposing the container also
        /// disposes the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.timerDecision = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(460, 110);
            this.labelMessage.TabIndex = 0;
            // 
            // buttonOK
            // 
            this.buttonOK.BackColor = System.Drawing.Color.GhostWhite;
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(382, 130);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(90, 30);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = false;
            // 
            // timerDecision
            // 
            this.timerDecision.Enabled = true;
            this.timerDecision.Interval = 1000;
            this.timerDecision.Tick += new System.EventHandler(this.timerDecision_Tick);
            // 
            // FormWaitingMessage
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Lavender;
            this.ClientSize = new System.Drawing.Size(484, 172);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWaitingMessage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Message";
            this.ResumeLayout(false);
        }
    }
}
