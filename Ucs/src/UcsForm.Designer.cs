namespace Ucs
{
    partial class UcsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UcsForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.UcsFormLabel = new System.Windows.Forms.Label();
            this.UcsFormCancelButton = new System.Windows.Forms.Button();
            this.UcsFormYesButton = new System.Windows.Forms.Button();
            this.UcsFormNoButton = new System.Windows.Forms.Button();
            this.UcsTitleLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::Ucs.Windows.Properties.Resources.cydevel_logo;
            this.pictureBox1.Location = new System.Drawing.Point(201, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(80, 80);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // UcsFormLabel
            // 
            this.UcsFormLabel.BackColor = System.Drawing.Color.Transparent;
            this.UcsFormLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F);
            this.UcsFormLabel.Location = new System.Drawing.Point(12, 128);
            this.UcsFormLabel.Name = "UcsFormLabel";
            this.UcsFormLabel.Size = new System.Drawing.Size(460, 59);
            this.UcsFormLabel.TabIndex = 1;
            this.UcsFormLabel.Text = "Cydevel - UCS";
            this.UcsFormLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // UcsFormCancelButton
            // 
            this.UcsFormCancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.UcsFormCancelButton.Location = new System.Drawing.Point(12, 201);
            this.UcsFormCancelButton.Name = "UcsFormCancelButton";
            this.UcsFormCancelButton.Size = new System.Drawing.Size(460, 48);
            this.UcsFormCancelButton.TabIndex = 2;
            this.UcsFormCancelButton.Text = "Закрыть";
            this.UcsFormCancelButton.UseVisualStyleBackColor = true;
            this.UcsFormCancelButton.Click += new System.EventHandler(this.UcsFormCancelButton_Click);
            // 
            // UcsFormYesButton
            // 
            this.UcsFormYesButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.UcsFormYesButton.Location = new System.Drawing.Point(279, 201);
            this.UcsFormYesButton.Name = "UcsFormYesButton";
            this.UcsFormYesButton.Size = new System.Drawing.Size(193, 48);
            this.UcsFormYesButton.TabIndex = 3;
            this.UcsFormYesButton.Text = "Да";
            this.UcsFormYesButton.UseVisualStyleBackColor = true;
            this.UcsFormYesButton.Click += new System.EventHandler(this.UcsFormYesButton_Click);
            // 
            // UcsFormNoButton
            // 
            this.UcsFormNoButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F);
            this.UcsFormNoButton.Location = new System.Drawing.Point(12, 201);
            this.UcsFormNoButton.Name = "UcsFormNoButton";
            this.UcsFormNoButton.Size = new System.Drawing.Size(192, 48);
            this.UcsFormNoButton.TabIndex = 4;
            this.UcsFormNoButton.Text = "Нет";
            this.UcsFormNoButton.UseVisualStyleBackColor = true;
            this.UcsFormNoButton.Click += new System.EventHandler(this.UcsFormNoButton_Click);
            // 
            // UcsTitleLabel
            // 
            this.UcsTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.UcsTitleLabel.Location = new System.Drawing.Point(12, 104);
            this.UcsTitleLabel.Name = "UcsTitleLabel";
            this.UcsTitleLabel.Size = new System.Drawing.Size(460, 24);
            this.UcsTitleLabel.TabIndex = 5;
            this.UcsTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // UcsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 261);
            this.Controls.Add(this.UcsTitleLabel);
            this.Controls.Add(this.UcsFormNoButton);
            this.Controls.Add(this.UcsFormYesButton);
            this.Controls.Add(this.UcsFormCancelButton);
            this.Controls.Add(this.UcsFormLabel);
            this.Controls.Add(this.pictureBox1);
            this.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UcsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CYDEVEL - UCS";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label UcsFormLabel;
        private System.Windows.Forms.Button UcsFormCancelButton;
        private System.Windows.Forms.Button UcsFormYesButton;
        private System.Windows.Forms.Button UcsFormNoButton;
        private System.Windows.Forms.Label UcsTitleLabel;

        #endregion
    }
}
