namespace sTFTPnetGUI
{
    partial class Form1
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxServer = new System.Windows.Forms.TextBox();
            this.numericUpDownServer = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownCommPort = new System.Windows.Forms.NumericUpDown();
            this.checkBoxIsSame = new System.Windows.Forms.CheckBox();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.textBoxRootPath = new System.Windows.Forms.TextBox();
            this.labelRootPath = new System.Windows.Forms.Label();
            this.buttonSelectFolder = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownTimeout = new System.Windows.Forms.NumericUpDown();
            this.buttonExit = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCommPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server";
            this.toolTip1.SetToolTip(this.label1, global::sTFTPnetGUI.Properties.Resources.ServerTooltip);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 12);
            this.label2.TabIndex = 1;
            this.label2.Text = "CommPort";
            this.toolTip1.SetToolTip(this.label2, global::sTFTPnetGUI.Properties.Resources.CommPortTooltip);
            // 
            // textBoxServer
            // 
            this.textBoxServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxServer.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.textBoxServer.Location = new System.Drawing.Point(85, 17);
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.Size = new System.Drawing.Size(162, 19);
            this.textBoxServer.TabIndex = 2;
            this.textBoxServer.Text = "127.0.0.1";
            this.toolTip1.SetToolTip(this.textBoxServer, global::sTFTPnetGUI.Properties.Resources.ServerTooltip);
            // 
            // numericUpDownServer
            // 
            this.numericUpDownServer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownServer.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.numericUpDownServer.Location = new System.Drawing.Point(253, 18);
            this.numericUpDownServer.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownServer.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownServer.Name = "numericUpDownServer";
            this.numericUpDownServer.Size = new System.Drawing.Size(57, 19);
            this.numericUpDownServer.TabIndex = 3;
            this.numericUpDownServer.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip1.SetToolTip(this.numericUpDownServer, global::sTFTPnetGUI.Properties.Resources.ServerTooltip);
            this.numericUpDownServer.Value = new decimal(new int[] {
            69,
            0,
            0,
            0});
            this.numericUpDownServer.ValueChanged += new System.EventHandler(this.numericUpDownServer_ValueChanged);
            // 
            // numericUpDownCommPort
            // 
            this.numericUpDownCommPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownCommPort.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.numericUpDownCommPort.Location = new System.Drawing.Point(253, 43);
            this.numericUpDownCommPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownCommPort.Name = "numericUpDownCommPort";
            this.numericUpDownCommPort.Size = new System.Drawing.Size(57, 19);
            this.numericUpDownCommPort.TabIndex = 4;
            this.numericUpDownCommPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip1.SetToolTip(this.numericUpDownCommPort, global::sTFTPnetGUI.Properties.Resources.CommPortTooltip);
            this.numericUpDownCommPort.ValueChanged += new System.EventHandler(this.numericUpDownCommPort_ValueChanged);
            // 
            // checkBoxIsSame
            // 
            this.checkBoxIsSame.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxIsSame.AutoSize = true;
            this.checkBoxIsSame.Location = new System.Drawing.Point(237, 118);
            this.checkBoxIsSame.Name = "checkBoxIsSame";
            this.checkBoxIsSame.Size = new System.Drawing.Size(73, 16);
            this.checkBoxIsSame.TabIndex = 5;
            this.checkBoxIsSame.Text = global::sTFTPnetGUI.Properties.Resources.SameCheckText;
            this.toolTip1.SetToolTip(this.checkBoxIsSame, global::sTFTPnetGUI.Properties.Resources.SameCheckTooltip);
            this.checkBoxIsSame.UseVisualStyleBackColor = true;
            this.checkBoxIsSame.CheckStateChanged += new System.EventHandler(this.checkBoxIsSame_CheckStateChanged);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Location = new System.Drawing.Point(14, 114);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(57, 23);
            this.buttonLoad.TabIndex = 6;
            this.buttonLoad.Text = global::sTFTPnetGUI.Properties.Resources.ButtonTextLoad;
            this.toolTip1.SetToolTip(this.buttonLoad, global::sTFTPnetGUI.Properties.Resources.ButtonTooltip);
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLog.Location = new System.Drawing.Point(14, 144);
            this.textBoxLog.MaxLength = 0;
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.Size = new System.Drawing.Size(296, 63);
            this.textBoxLog.TabIndex = 7;
            this.toolTip1.SetToolTip(this.textBoxLog, global::sTFTPnetGUI.Properties.Resources.logTooltip);
            // 
            // textBoxRootPath
            // 
            this.textBoxRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRootPath.Location = new System.Drawing.Point(85, 67);
            this.textBoxRootPath.Name = "textBoxRootPath";
            this.textBoxRootPath.Size = new System.Drawing.Size(162, 19);
            this.textBoxRootPath.TabIndex = 8;
            this.toolTip1.SetToolTip(this.textBoxRootPath, global::sTFTPnetGUI.Properties.Resources.RootPathTooltip);
            // 
            // labelRootPath
            // 
            this.labelRootPath.AutoSize = true;
            this.labelRootPath.Location = new System.Drawing.Point(12, 70);
            this.labelRootPath.Name = "labelRootPath";
            this.labelRootPath.Size = new System.Drawing.Size(52, 12);
            this.labelRootPath.TabIndex = 9;
            this.labelRootPath.Text = "RootPath";
            this.toolTip1.SetToolTip(this.labelRootPath, global::sTFTPnetGUI.Properties.Resources.RootPathTooltip);
            // 
            // buttonSelectFolder
            // 
            this.buttonSelectFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectFolder.Location = new System.Drawing.Point(253, 65);
            this.buttonSelectFolder.Name = "buttonSelectFolder";
            this.buttonSelectFolder.Size = new System.Drawing.Size(57, 23);
            this.buttonSelectFolder.TabIndex = 10;
            this.buttonSelectFolder.Text = global::sTFTPnetGUI.Properties.Resources.RootPathButtonText;
            this.toolTip1.SetToolTip(this.buttonSelectFolder, global::sTFTPnetGUI.Properties.Resources.RootPathTooltip);
            this.buttonSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSelectFolder.Click += new System.EventHandler(this.buttonSelectFolder_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 12);
            this.label3.TabIndex = 11;
            this.label3.Text = "Timeout(sec)";
            this.toolTip1.SetToolTip(this.label3, global::sTFTPnetGUI.Properties.Resources.TimeoutTooltip);
            // 
            // numericUpDownTimeout
            // 
            this.numericUpDownTimeout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numericUpDownTimeout.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.numericUpDownTimeout.Location = new System.Drawing.Point(253, 92);
            this.numericUpDownTimeout.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownTimeout.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numericUpDownTimeout.Name = "numericUpDownTimeout";
            this.numericUpDownTimeout.Size = new System.Drawing.Size(57, 19);
            this.numericUpDownTimeout.TabIndex = 12;
            this.numericUpDownTimeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.toolTip1.SetToolTip(this.numericUpDownTimeout, global::sTFTPnetGUI.Properties.Resources.TimeoutTooltip);
            this.numericUpDownTimeout.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // buttonExit
            // 
            this.buttonExit.Location = new System.Drawing.Point(77, 114);
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.Size = new System.Drawing.Size(57, 23);
            this.buttonExit.TabIndex = 13;
            this.buttonExit.Text = global::sTFTPnetGUI.Properties.Resources.ExitText;
            this.toolTip1.SetToolTip(this.buttonExit, global::sTFTPnetGUI.Properties.Resources.ExitTooltip);
            this.buttonExit.UseVisualStyleBackColor = true;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(322, 219);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonLoad);
            this.Controls.Add(this.numericUpDownTimeout);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonSelectFolder);
            this.Controls.Add(this.labelRootPath);
            this.Controls.Add(this.textBoxRootPath);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.checkBoxIsSame);
            this.Controls.Add(this.numericUpDownCommPort);
            this.Controls.Add(this.numericUpDownServer);
            this.Controls.Add(this.textBoxServer);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(338, 258);
            this.Name = "Form1";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCommPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxServer;
        private System.Windows.Forms.NumericUpDown numericUpDownServer;
        private System.Windows.Forms.NumericUpDown numericUpDownCommPort;
        private System.Windows.Forms.CheckBox checkBoxIsSame;
        private System.Windows.Forms.Button buttonLoad;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.Windows.Forms.TextBox textBoxRootPath;
        private System.Windows.Forms.Label labelRootPath;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button buttonSelectFolder;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDownTimeout;
        private System.Windows.Forms.Button buttonExit;
    }
}
