using System;
using System.Windows.Forms;
using System.Drawing;

namespace FENVOZO.EPICap3MPageReaderFENVOZO
{
    partial class FormCapture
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCapture));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRescan = new System.Windows.Forms.Button();
            this.btnReject = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtPrompt = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDocType = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.picPhoto = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.picDocument = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtMRZ = new System.Windows.Forms.Label();
            this.txtTestsPassed = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.txtTestsFailed = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPhoto)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDocument)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnRescan
            // 
            resources.ApplyResources(this.btnRescan, "btnRescan");
            this.btnRescan.Name = "btnRescan";
            this.btnRescan.UseVisualStyleBackColor = true;
            this.btnRescan.Click += new System.EventHandler(this.btnRescan_Click);
            // 
            // btnReject
            // 
            resources.ApplyResources(this.btnReject, "btnReject");
            this.btnReject.Name = "btnReject";
            this.btnReject.UseVisualStyleBackColor = true;
            this.btnReject.Click += new System.EventHandler(this.btnReject_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtPrompt
            // 
            resources.ApplyResources(this.txtPrompt, "txtPrompt");
            this.txtPrompt.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtPrompt.Name = "txtPrompt";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtDocType
            // 
            this.txtDocType.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.txtDocType, "txtDocType");
            this.txtDocType.Name = "txtDocType";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // txtName
            // 
            resources.ApplyResources(this.txtName, "txtName");
            this.txtName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtName.Name = "txtName";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // picPhoto
            // 
            this.picPhoto.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.picPhoto, "picPhoto");
            this.picPhoto.Name = "picPhoto";
            this.picPhoto.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // picDocument
            // 
            resources.ApplyResources(this.picDocument, "picDocument");
            this.picDocument.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.picDocument.Name = "picDocument";
            this.picDocument.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // txtMRZ
            // 
            this.txtMRZ.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.txtMRZ, "txtMRZ");
            this.txtMRZ.Name = "txtMRZ";
            // 
            // txtTestsPassed
            // 
            resources.ApplyResources(this.txtTestsPassed, "txtTestsPassed");
            this.txtTestsPassed.Name = "txtTestsPassed";
            this.txtTestsPassed.ReadOnly = true;
            this.txtTestsPassed.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // txtTestsFailed
            // 
            resources.ApplyResources(this.txtTestsFailed, "txtTestsFailed");
            this.txtTestsFailed.Name = "txtTestsFailed";
            this.txtTestsFailed.ReadOnly = true;
            this.txtTestsFailed.TabStop = false;
            // 
            // FormCapture
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtTestsFailed);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtTestsPassed);
            this.Controls.Add(this.txtMRZ);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.picDocument);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.picPhoto);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtDocType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPrompt);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnReject);
            this.Controls.Add(this.btnRescan);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCapture";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.FormCapture_Load);
            this.Shown += new System.EventHandler(this.FormCapture_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormCapture_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.picPhoto)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDocument)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Button btnCancel;
        private Button btnRescan;
        private Button btnReject;
        private Button btnOK;
        private Label txtPrompt;
        private Label label2;
        private Label txtDocType;
        private Label label1;
        private Label txtName;
        private Label label3;
        private PictureBox picPhoto;
        private Label label4;
        private PictureBox picDocument;
        private Label label5;
        private Label txtMRZ;
        private TextBox txtTestsPassed;
        private Label label6;
        private Label label7;
        private TextBox txtTestsFailed;
    }
}
