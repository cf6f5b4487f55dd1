namespace JALLALIO.NetLoader {
    partial class GUILoader {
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GUILoader));
			this.lbl_BaseUri = new System.Windows.Forms.Label();
			this.lbl_LocalCodePath = new System.Windows.Forms.Label();
			this.lbl_ApplicationName = new System.Windows.Forms.Label();
			this.lbl_ContactGeneralInfo = new System.Windows.Forms.Label();
			this.tb_BaseUri = new System.Windows.Forms.TextBox();
			this.tb_LocalCodePath = new System.Windows.Forms.TextBox();
			this.ss_Status = new System.Windows.Forms.StatusStrip();
			this.lbl_Status = new System.Windows.Forms.ToolStripStatusLabel();
			this.lbl_ContactEmail = new System.Windows.Forms.Label();
			this.lbl_ContactPhone = new System.Windows.Forms.Label();
			this.lbl_ApplicationUri = new System.Windows.Forms.Label();
			this.tb_GeneralInfo = new System.Windows.Forms.TextBox();
			this.tb_ApplicationUri = new System.Windows.Forms.TextBox();
			this.tb_ReceivedXML = new System.Windows.Forms.TextBox();
			this.tb_ApplicationName = new System.Windows.Forms.TextBox();
			this.tb_LocalDataPath = new System.Windows.Forms.TextBox();
			this.lbl_LocalDataPath = new System.Windows.Forms.Label();
			this.tb_GeneratedINI = new System.Windows.Forms.TextBox();
			this.tb_ApplicationParameters = new System.Windows.Forms.TextBox();
			this.lbl_ApplicationParameters = new System.Windows.Forms.Label();
			this.tb_ParametersPage = new System.Windows.Forms.TextBox();
			this.lbl_ParametersPage = new System.Windows.Forms.Label();
			this.lbl_ReceivedXML = new System.Windows.Forms.Label();
			this.btn_ShowError = new System.Windows.Forms.Button();
			this.tb_FootPrints = new System.Windows.Forms.TextBox();
			this.ss_Status.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbl_BaseUri
			// 
			this.lbl_BaseUri.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbl_BaseUri.AutoSize = true;
			this.lbl_BaseUri.CausesValidation = false;
			this.lbl_BaseUri.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_BaseUri.Location = new System.Drawing.Point(12, 439);
			this.lbl_BaseUri.Name = "lbl_BaseUri";
			this.lbl_BaseUri.Size = new System.Drawing.Size(62, 13);
			this.lbl_BaseUri.TabIndex = 0;
			this.lbl_BaseUri.Text = "Loader Uri: ";
			this.lbl_BaseUri.Visible = false;
			// 
			// lbl_LocalCodePath
			// 
			this.lbl_LocalCodePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbl_LocalCodePath.AutoSize = true;
			this.lbl_LocalCodePath.CausesValidation = false;
			this.lbl_LocalCodePath.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_LocalCodePath.Location = new System.Drawing.Point(12, 465);
			this.lbl_LocalCodePath.Name = "lbl_LocalCodePath";
			this.lbl_LocalCodePath.Size = new System.Drawing.Size(63, 13);
			this.lbl_LocalCodePath.TabIndex = 2;
			this.lbl_LocalCodePath.Text = "Code Path: ";
			this.lbl_LocalCodePath.Visible = false;
			// 
			// lbl_ApplicationName
			// 
			this.lbl_ApplicationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ApplicationName.AutoSize = true;
			this.lbl_ApplicationName.CausesValidation = false;
			this.lbl_ApplicationName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ApplicationName.Location = new System.Drawing.Point(500, 439);
			this.lbl_ApplicationName.Name = "lbl_ApplicationName";
			this.lbl_ApplicationName.Size = new System.Drawing.Size(96, 13);
			this.lbl_ApplicationName.TabIndex = 4;
			this.lbl_ApplicationName.Text = "Application Name: ";
			this.lbl_ApplicationName.Visible = false;
			// 
			// lbl_ContactGeneralInfo
			// 
			this.lbl_ContactGeneralInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ContactGeneralInfo.CausesValidation = false;
			this.lbl_ContactGeneralInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ContactGeneralInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.087379F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_ContactGeneralInfo.Location = new System.Drawing.Point(26, 85);
			this.lbl_ContactGeneralInfo.Name = "lbl_ContactGeneralInfo";
			this.lbl_ContactGeneralInfo.Size = new System.Drawing.Size(730, 21);
			this.lbl_ContactGeneralInfo.TabIndex = 6;
			this.lbl_ContactGeneralInfo.Text = "Contact General Info";
			this.lbl_ContactGeneralInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lbl_ContactGeneralInfo.Visible = false;
			// 
			// tb_BaseUri
			// 
			this.tb_BaseUri.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_BaseUri.CausesValidation = false;
			this.tb_BaseUri.Location = new System.Drawing.Point(80, 435);
			this.tb_BaseUri.Name = "tb_BaseUri";
			this.tb_BaseUri.ReadOnly = true;
			this.tb_BaseUri.Size = new System.Drawing.Size(406, 20);
			this.tb_BaseUri.TabIndex = 9;
			this.tb_BaseUri.Visible = false;
			this.tb_BaseUri.WordWrap = false;
			// 
			// tb_LocalCodePath
			// 
			this.tb_LocalCodePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_LocalCodePath.CausesValidation = false;
			this.tb_LocalCodePath.Location = new System.Drawing.Point(80, 461);
			this.tb_LocalCodePath.Name = "tb_LocalCodePath";
			this.tb_LocalCodePath.ReadOnly = true;
			this.tb_LocalCodePath.Size = new System.Drawing.Size(406, 20);
			this.tb_LocalCodePath.TabIndex = 10;
			this.tb_LocalCodePath.Visible = false;
			this.tb_LocalCodePath.WordWrap = false;
			// 
			// ss_Status
			// 
			this.ss_Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbl_Status});
			this.ss_Status.Location = new System.Drawing.Point(0, 540);
			this.ss_Status.Name = "ss_Status";
			this.ss_Status.Size = new System.Drawing.Size(782, 22);
			this.ss_Status.TabIndex = 13;
			this.ss_Status.Text = "statusStrip1";
			// 
			// lbl_Status
			// 
			this.lbl_Status.BackColor = System.Drawing.SystemColors.Control;
			this.lbl_Status.Name = "lbl_Status";
			this.lbl_Status.Size = new System.Drawing.Size(151, 17);
			this.lbl_Status.Text = "Checking configuration file";
			// 
			// lbl_ContactEmail
			// 
			this.lbl_ContactEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ContactEmail.CausesValidation = false;
			this.lbl_ContactEmail.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ContactEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.087379F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_ContactEmail.Location = new System.Drawing.Point(28, 118);
			this.lbl_ContactEmail.Name = "lbl_ContactEmail";
			this.lbl_ContactEmail.Size = new System.Drawing.Size(727, 21);
			this.lbl_ContactEmail.TabIndex = 14;
			this.lbl_ContactEmail.Text = "Contact Email";
			this.lbl_ContactEmail.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lbl_ContactEmail.Visible = false;
			// 
			// lbl_ContactPhone
			// 
			this.lbl_ContactPhone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ContactPhone.CausesValidation = false;
			this.lbl_ContactPhone.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ContactPhone.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.087379F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbl_ContactPhone.Location = new System.Drawing.Point(28, 143);
			this.lbl_ContactPhone.Name = "lbl_ContactPhone";
			this.lbl_ContactPhone.Size = new System.Drawing.Size(727, 21);
			this.lbl_ContactPhone.TabIndex = 15;
			this.lbl_ContactPhone.Text = "Contact Phone";
			this.lbl_ContactPhone.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lbl_ContactPhone.Visible = false;
			// 
			// lbl_ApplicationUri
			// 
			this.lbl_ApplicationUri.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbl_ApplicationUri.AutoSize = true;
			this.lbl_ApplicationUri.CausesValidation = false;
			this.lbl_ApplicationUri.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ApplicationUri.Location = new System.Drawing.Point(12, 516);
			this.lbl_ApplicationUri.Name = "lbl_ApplicationUri";
			this.lbl_ApplicationUri.Size = new System.Drawing.Size(81, 13);
			this.lbl_ApplicationUri.TabIndex = 16;
			this.lbl_ApplicationUri.Text = "Application Uri: ";
			this.lbl_ApplicationUri.Visible = false;
			// 
			// tb_GeneralInfo
			// 
			this.tb_GeneralInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_GeneralInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tb_GeneralInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.087379F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tb_GeneralInfo.Location = new System.Drawing.Point(104, 13);
			this.tb_GeneralInfo.Multiline = true;
			this.tb_GeneralInfo.Name = "tb_GeneralInfo";
			this.tb_GeneralInfo.ReadOnly = true;
			this.tb_GeneralInfo.Size = new System.Drawing.Size(575, 60);
			this.tb_GeneralInfo.TabIndex = 17;
			this.tb_GeneralInfo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.tb_GeneralInfo.Visible = false;
			// 
			// tb_ApplicationUri
			// 
			this.tb_ApplicationUri.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ApplicationUri.CausesValidation = false;
			this.tb_ApplicationUri.Location = new System.Drawing.Point(99, 513);
			this.tb_ApplicationUri.Name = "tb_ApplicationUri";
			this.tb_ApplicationUri.ReadOnly = true;
			this.tb_ApplicationUri.Size = new System.Drawing.Size(671, 20);
			this.tb_ApplicationUri.TabIndex = 18;
			this.tb_ApplicationUri.Visible = false;
			this.tb_ApplicationUri.WordWrap = false;
			// 
			// tb_ReceivedXML
			// 
			this.tb_ReceivedXML.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ReceivedXML.Location = new System.Drawing.Point(12, 196);
			this.tb_ReceivedXML.Multiline = true;
			this.tb_ReceivedXML.Name = "tb_ReceivedXML";
			this.tb_ReceivedXML.ReadOnly = true;
			this.tb_ReceivedXML.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_ReceivedXML.Size = new System.Drawing.Size(758, 130);
			this.tb_ReceivedXML.TabIndex = 19;
			this.tb_ReceivedXML.Visible = false;
			// 
			// tb_ApplicationName
			// 
			this.tb_ApplicationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ApplicationName.CausesValidation = false;
			this.tb_ApplicationName.Location = new System.Drawing.Point(602, 435);
			this.tb_ApplicationName.Name = "tb_ApplicationName";
			this.tb_ApplicationName.ReadOnly = true;
			this.tb_ApplicationName.Size = new System.Drawing.Size(168, 20);
			this.tb_ApplicationName.TabIndex = 12;
			this.tb_ApplicationName.Visible = false;
			this.tb_ApplicationName.WordWrap = false;
			// 
			// tb_LocalDataPath
			// 
			this.tb_LocalDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_LocalDataPath.CausesValidation = false;
			this.tb_LocalDataPath.Location = new System.Drawing.Point(80, 487);
			this.tb_LocalDataPath.Name = "tb_LocalDataPath";
			this.tb_LocalDataPath.ReadOnly = true;
			this.tb_LocalDataPath.Size = new System.Drawing.Size(406, 20);
			this.tb_LocalDataPath.TabIndex = 21;
			this.tb_LocalDataPath.Visible = false;
			this.tb_LocalDataPath.WordWrap = false;
			// 
			// lbl_LocalDataPath
			// 
			this.lbl_LocalDataPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_LocalDataPath.AutoSize = true;
			this.lbl_LocalDataPath.CausesValidation = false;
			this.lbl_LocalDataPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_LocalDataPath.Location = new System.Drawing.Point(12, 491);
			this.lbl_LocalDataPath.Name = "lbl_LocalDataPath";
			this.lbl_LocalDataPath.Size = new System.Drawing.Size(61, 13);
			this.lbl_LocalDataPath.TabIndex = 20;
			this.lbl_LocalDataPath.Text = "Data Path: ";
			this.lbl_LocalDataPath.Visible = false;
			// 
			// tb_GeneratedINI
			// 
			this.tb_GeneratedINI.Location = new System.Drawing.Point(12, 327);
			this.tb_GeneratedINI.MinimumSize = new System.Drawing.Size(4, 17);
			this.tb_GeneratedINI.Multiline = true;
			this.tb_GeneratedINI.Name = "tb_GeneratedINI";
			this.tb_GeneratedINI.ReadOnly = true;
			this.tb_GeneratedINI.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_GeneratedINI.Size = new System.Drawing.Size(363, 91);
			this.tb_GeneratedINI.TabIndex = 22;
			this.tb_GeneratedINI.Visible = false;
			// 
			// tb_ApplicationParameters
			// 
			this.tb_ApplicationParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ApplicationParameters.CausesValidation = false;
			this.tb_ApplicationParameters.Location = new System.Drawing.Point(602, 484);
			this.tb_ApplicationParameters.Name = "tb_ApplicationParameters";
			this.tb_ApplicationParameters.ReadOnly = true;
			this.tb_ApplicationParameters.Size = new System.Drawing.Size(168, 20);
			this.tb_ApplicationParameters.TabIndex = 24;
			this.tb_ApplicationParameters.Visible = false;
			this.tb_ApplicationParameters.WordWrap = false;
			// 
			// lbl_ApplicationParameters
			// 
			this.lbl_ApplicationParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ApplicationParameters.AutoSize = true;
			this.lbl_ApplicationParameters.CausesValidation = false;
			this.lbl_ApplicationParameters.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ApplicationParameters.Location = new System.Drawing.Point(500, 488);
			this.lbl_ApplicationParameters.Name = "lbl_ApplicationParameters";
			this.lbl_ApplicationParameters.Size = new System.Drawing.Size(91, 13);
			this.lbl_ApplicationParameters.TabIndex = 23;
			this.lbl_ApplicationParameters.Text = "Start Parameters: ";
			this.lbl_ApplicationParameters.Visible = false;
			// 
			// tb_ParametersPage
			// 
			this.tb_ParametersPage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ParametersPage.CausesValidation = false;
			this.tb_ParametersPage.Location = new System.Drawing.Point(602, 458);
			this.tb_ParametersPage.Name = "tb_ParametersPage";
			this.tb_ParametersPage.ReadOnly = true;
			this.tb_ParametersPage.Size = new System.Drawing.Size(168, 20);
			this.tb_ParametersPage.TabIndex = 26;
			this.tb_ParametersPage.Visible = false;
			this.tb_ParametersPage.WordWrap = false;
			// 
			// lbl_ParametersPage
			// 
			this.lbl_ParametersPage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl_ParametersPage.AutoSize = true;
			this.lbl_ParametersPage.CausesValidation = false;
			this.lbl_ParametersPage.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ParametersPage.Location = new System.Drawing.Point(500, 462);
			this.lbl_ParametersPage.Name = "lbl_ParametersPage";
			this.lbl_ParametersPage.Size = new System.Drawing.Size(94, 13);
			this.lbl_ParametersPage.TabIndex = 25;
			this.lbl_ParametersPage.Text = "Parameters Page: ";
			this.lbl_ParametersPage.Visible = false;
			// 
			// lbl_ReceivedXML
			// 
			this.lbl_ReceivedXML.AutoSize = true;
			this.lbl_ReceivedXML.CausesValidation = false;
			this.lbl_ReceivedXML.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lbl_ReceivedXML.Location = new System.Drawing.Point(12, 180);
			this.lbl_ReceivedXML.Name = "lbl_ReceivedXML";
			this.lbl_ReceivedXML.Size = new System.Drawing.Size(81, 13);
			this.lbl_ReceivedXML.TabIndex = 27;
			this.lbl_ReceivedXML.Text = "Received XML:";
			this.lbl_ReceivedXML.Visible = false;
			// 
			// btn_ShowError
			// 
			this.btn_ShowError.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_ShowError.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.btn_ShowError.Location = new System.Drawing.Point(706, 538);
			this.btn_ShowError.Name = "btn_ShowError";
			this.btn_ShowError.Size = new System.Drawing.Size(75, 23);
			this.btn_ShowError.TabIndex = 28;
			this.btn_ShowError.Text = "Error";
			this.btn_ShowError.UseVisualStyleBackColor = true;
			this.btn_ShowError.Visible = false;
			this.btn_ShowError.Click += new System.EventHandler(this.btn_ShowError_Click);
			// 
			// tb_FootPrints
			// 
			this.tb_FootPrints.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.tb_FootPrints.Location = new System.Drawing.Point(381, 327);
			this.tb_FootPrints.MinimumSize = new System.Drawing.Size(4, 17);
			this.tb_FootPrints.Multiline = true;
			this.tb_FootPrints.Name = "tb_FootPrints";
			this.tb_FootPrints.ReadOnly = true;
			this.tb_FootPrints.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tb_FootPrints.Size = new System.Drawing.Size(389, 91);
			this.tb_FootPrints.TabIndex = 29;
			this.tb_FootPrints.Visible = false;
			// 
			// GUILoader
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(782, 562);
			this.Controls.Add(this.tb_FootPrints);
			this.Controls.Add(this.btn_ShowError);
			this.Controls.Add(this.tb_ReceivedXML);
			this.Controls.Add(this.lbl_ReceivedXML);
			this.Controls.Add(this.tb_ParametersPage);
			this.Controls.Add(this.lbl_ParametersPage);
			this.Controls.Add(this.tb_ApplicationParameters);
			this.Controls.Add(this.lbl_ApplicationParameters);
			this.Controls.Add(this.tb_LocalDataPath);
			this.Controls.Add(this.lbl_LocalDataPath);
			this.Controls.Add(this.tb_ApplicationUri);
			this.Controls.Add(this.tb_GeneralInfo);
			this.Controls.Add(this.lbl_ApplicationUri);
			this.Controls.Add(this.lbl_ContactPhone);
			this.Controls.Add(this.lbl_ContactEmail);
			this.Controls.Add(this.ss_Status);
			this.Controls.Add(this.tb_ApplicationName);
			this.Controls.Add(this.tb_LocalCodePath);
			this.Controls.Add(this.tb_BaseUri);
			this.Controls.Add(this.lbl_ContactGeneralInfo);
			this.Controls.Add(this.lbl_ApplicationName);
			this.Controls.Add(this.lbl_LocalCodePath);
			this.Controls.Add(this.lbl_BaseUri);
			this.Controls.Add(this.tb_GeneratedINI);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(796, 422);
			this.Name = "GUILoader";
			this.Text = "JALLALIO Application Deployment System";
			this.Load += new System.EventHandler(this.GUILoader_Load);
			this.ss_Status.ResumeLayout(false);
			this.ss_Status.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbl_BaseUri;
        private System.Windows.Forms.Label lbl_LocalCodePath;
        private System.Windows.Forms.Label lbl_ApplicationName;
        private System.Windows.Forms.Label lbl_ContactGeneralInfo;
        private System.Windows.Forms.TextBox tb_BaseUri;
        private System.Windows.Forms.TextBox tb_LocalCodePath;
        private System.Windows.Forms.StatusStrip ss_Status;
        private System.Windows.Forms.ToolStripStatusLabel lbl_Status;
        private System.Windows.Forms.Label lbl_ContactEmail;
        private System.Windows.Forms.Label lbl_ContactPhone;
        private System.Windows.Forms.Label lbl_ApplicationUri;
        private System.Windows.Forms.TextBox tb_GeneralInfo;
        private System.Windows.Forms.TextBox tb_ApplicationUri;
        private System.Windows.Forms.TextBox tb_ReceivedXML;
        private System.Windows.Forms.TextBox tb_ApplicationName;
        private System.Windows.Forms.TextBox tb_LocalDataPath;
        private System.Windows.Forms.Label lbl_LocalDataPath;
        private System.Windows.Forms.TextBox tb_GeneratedINI;
        private System.Windows.Forms.TextBox tb_ApplicationParameters;
        private System.Windows.Forms.Label lbl_ApplicationParameters;
        private System.Windows.Forms.TextBox tb_ParametersPage;
        private System.Windows.Forms.Label lbl_ParametersPage;
        private System.Windows.Forms.Label lbl_ReceivedXML;
        private System.Windows.Forms.Button btn_ShowError;
		private System.Windows.Forms.TextBox tb_FootPrints;
	}
}
