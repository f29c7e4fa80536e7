namespace TypeLib
{
    partial class MyMessage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            this.components = new System.ComponentModel.Container();
            this.picture_telvoRa = new System.Windows.Forms.PictureBox();
            this.label_CaptionMessage1 = new System.Windows.Forms.Label();
            this.label_messErr = new System.Windows.Forms.Label();
            this.panel_button = new System.Windows.Forms.Panel();
            this.textBox_DownTechInf = new System.Windows.Forms.TextBox();
            this.textBox_UpMessage = new System.Windows.Forms.TextBox();
            this.button_CopyMess = new System.Windows.Forms.Button();
            this.button_CopyTextError = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label_result = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.picture_telvoRa)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // picture_telvoRa
            // 
            this.picture_telvoRa.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.picture_telvoRa.Location = new System.Drawing.Point(16, 17);
            this.picture_telvoRa.Name = "picture_telvoRa";
            this.picture_telvoRa.Size = new System.Drawing.Size(90, 87);
            this.picture_telvoRa.TabIndex = 0;
            this.picture_telvoRa.TabStop = false;
            // 
            // label_CaptionMessage1
            // 
            this.label_CaptionMessage1.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_CaptionMessage1.ForeColor = System.Drawing.Color.Red;
            this.label_CaptionMessage1.Location = new System.Drawing.Point(118, 17);
            this.label_CaptionMessage1.Name = "label_CaptionMessage1";
            this.label_CaptionMessage1.Size = new System.Drawing.Size(408, 29);
            this.label_CaptionMessage1.TabIndex = 2;
            this.label_CaptionMessage1.Text = "Сообщение об ошибке";
            this.label_CaptionMessage1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label_messErr
            // 
            this.label_messErr.AutoSize = true;
            this.label_messErr.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_messErr.ForeColor = System.Drawing.Color.Red;
            this.label_messErr.Location = new System.Drawing.Point(12, 5);
            this.label_messErr.Name = "label_messErr";
            this.label_messErr.Size = new System.Drawing.Size(243, 24);
            this.label_messErr.TabIndex = 3;
            this.label_messErr.Text = "Техническая информация";
            // 
            // panel_button
            // 
            this.panel_button.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_button.Location = new System.Drawing.Point(0, 342);
            this.panel_button.Name = "panel_button";
            this.panel_button.Size = new System.Drawing.Size(581, 44);
            this.panel_button.TabIndex = 5;
            // 
            // textBox_DownTechInf
            // 
            this.textBox_DownTechInf.Location = new System.Drawing.Point(123, 32);
            this.textBox_DownTechInf.Multiline = true;
            this.textBox_DownTechInf.Name = "textBox_DownTechInf";
            this.textBox_DownTechInf.ReadOnly = true;
            this.textBox_DownTechInf.Size = new System.Drawing.Size(446, 122);
            this.textBox_DownTechInf.TabIndex = 6;
            // 
            // textBox_UpMessage
            // 
            this.textBox_UpMessage.BackColor = System.Drawing.SystemColors.Control;
            this.textBox_UpMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox_UpMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.textBox_UpMessage.ForeColor = System.Drawing.Color.Black;
            this.textBox_UpMessage.Location = new System.Drawing.Point(118, 57);
            this.textBox_UpMessage.Multiline = true;
            this.textBox_UpMessage.Name = "textBox_UpMessage";
            this.textBox_UpMessage.ReadOnly = true;
            this.textBox_UpMessage.Size = new System.Drawing.Size(408, 118);
            this.textBox_UpMessage.TabIndex = 7;
            this.textBox_UpMessage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // button_CopyMess
            // 
            this.button_CopyMess.BackgroundImage = global::TypeLib.Properties.Resources.copy;
            this.button_CopyMess.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_CopyMess.Location = new System.Drawing.Point(532, 14);
            this.button_CopyMess.Name = "button_CopyMess";
            this.button_CopyMess.Size = new System.Drawing.Size(37, 32);
            this.button_CopyMess.TabIndex = 8;
            this.button_CopyMess.UseVisualStyleBackColor = true;
            this.button_CopyMess.Click += new System.EventHandler(this.ButtonCopyMessClick);
            // 
            // button_CopyTextError
            // 
            this.button_CopyTextError.BackgroundImage = global::TypeLib.Properties.Resources.copy;
            this.button_CopyTextError.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button_CopyTextError.Location = new System.Drawing.Point(69, 32);
            this.button_CopyTextError.Name = "button_CopyTextError";
            this.button_CopyTextError.Size = new System.Drawing.Size(37, 32);
            this.button_CopyTextError.TabIndex = 9;
            this.button_CopyTextError.UseVisualStyleBackColor = true;
            this.button_CopyTextError.Click += new System.EventHandler(this.ButtonCopyTextErrorClick);
            // 
            // label_result
            // 
            this.label_result.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label_result.ForeColor = System.Drawing.Color.Red;
            this.label_result.Location = new System.Drawing.Point(12, 116);
            this.label_result.Name = "label_result";
            this.label_result.Size = new System.Drawing.Size(105, 38);
            this.label_result.TabIndex = 11;
            this.label_result.Text = "Message send";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label_messErr);
            this.panel1.Controls.Add(this.label_result);
            this.panel1.Controls.Add(this.button_CopyTextError);
            this.panel1.Controls.Add(this.textBox_DownTechInf);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 181);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(581, 161);
            this.panel1.TabIndex = 12;
            // 
            // MyMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(581, 386);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.button_CopyMess);
            this.Controls.Add(this.panel_button);
            this.Controls.Add(this.textBox_UpMessage);
            this.Controls.Add(this.label_CaptionMessage1);
            this.Controls.Add(this.picture_telvoRa);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MyMessage";
            this.Text = "Message";
            ((System.ComponentModel.ISupportInitialize)(this.picture_telvoRa)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        
        private System.Windows.Forms.PictureBox picture_telvoRa;
        private System.Windows.Forms.Label label_CaptionMessage1;
        private System.Windows.Forms.Label label_messErr;
        private System.Windows.Forms.Panel panel_button;
        private System.Windows.Forms.TextBox textBox_DownTechInf;
        private System.Windows.Forms.TextBox textBox_UpMessage;
        private System.Windows.Forms.Button button_CopyMess;
        private System.Windows.Forms.Button button_CopyTextError;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label_result;
        private System.Windows.Forms.Panel panel1;
    }
}
