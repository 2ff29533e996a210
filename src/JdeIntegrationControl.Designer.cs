namespace Brarovo.Integration.JDE
{
    partial class JdeIntegrationControl
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Метод, необходимый для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxTitle = new System.Windows.Forms.GroupBox();
            this.buttonStartFull = new DevExpress.XtraEditors.SimpleButton();
            this.marqueeProgressBarControl = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.lblProgressBar = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.periodControl = new Brarovo.UI.Common.PeriodControl();
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.checkEditIgnoreNotClosedSessions = new DevExpress.XtraEditors.CheckEdit();
            this.checkedListBoxControlOperation = new DevExpress.XtraEditors.CheckedListBoxControl();
            ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl.Properties)).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditIgnoreNotClosedSessions.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxControlOperation)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxTitle
            // 
            this.groupBoxTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxTitle.Location = new System.Drawing.Point(0, 0);
            this.groupBoxTitle.Name = "groupBoxTitle";
            this.groupBoxTitle.Size = new System.Drawing.Size(356, 82);
            this.groupBoxTitle.TabIndex = 8;
            this.groupBoxTitle.TabStop = false;
            this.groupBoxTitle.Text = "Выгрузка данных";
            // 
            // buttonStartFull
            // 
            this.buttonStartFull.Location = new System.Drawing.Point(253, 29);
            this.buttonStartFull.Name = "buttonStartFull";
            this.buttonStartFull.Size = new System.Drawing.Size(100, 23);
            this.buttonStartFull.TabIndex = 2;
            this.buttonStartFull.Text = "Export";
            this.buttonStartFull.Click += new System.EventHandler(this.buttonStartFull_Click);
            // 
            // marqueeProgressBarControl
            // 
            this.marqueeProgressBarControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.marqueeProgressBarControl.EditValue = 0;
            this.marqueeProgressBarControl.Location = new System.Drawing.Point(129, 58);
            this.marqueeProgressBarControl.Name = "marqueeProgressBarControl";
            this.marqueeProgressBarControl.Size = new System.Drawing.Size(118, 18);
            this.marqueeProgressBarControl.TabIndex = 4;
            this.marqueeProgressBarControl.Visible = false;
            // 
            // lblProgressBar
            // 
            this.lblProgressBar.Location = new System.Drawing.Point(3, 58);
            this.lblProgressBar.Name = "lblProgressBar";
            this.lblProgressBar.Size = new System.Drawing.Size(120, 13);
            this.lblProgressBar.TabIndex = 3;
            this.lblProgressBar.Text = "Exporting,please wait....";
            this.lblProgressBar.Visible = false;
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.Controls.Add(this.buttonStartFull, 2, 1);
            this.tableLayoutPanel.Controls.Add(this.periodControl, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.lblProgressBar, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.marqueeProgressBarControl, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.buttonCancel, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.checkEditIgnoreNotClosedSessions, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.checkedListBoxControlOperation, 0, 3);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 4;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(356, 262);
            this.tableLayoutPanel.TabIndex = 15;
            // 
            // periodControl
            // 
            this.periodControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.periodControl.AutoSize = true;
            this.periodControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.SetColumnSpan(this.periodControl, 3);
            this.periodControl.CurrentPeriodOnly = false;
            this.periodControl.CustomPeriodsVisible = false;
            this.periodControl.DateFrom = new System.DateTime(2014, 3, 31, 0, 0, 0, 0);
            this.periodControl.DateFromEnabled = true;
            this.periodControl.DateFromMaxValue = new System.DateTime(2300, 1, 1, 0, 0, 0, 0);
            this.periodControl.DateFromMinValue = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.periodControl.DateTo = new System.DateTime(2014, 3, 31, 0, 0, 0, 0);
            this.periodControl.DateToEnabled = true;
            this.periodControl.DateToMaxValue = new System.DateTime(2300, 1, 1, 0, 0, 0, 0);
            this.periodControl.DateToMinValue = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.periodControl.Location = new System.Drawing.Point(3, 3);
            this.periodControl.Name = "periodControl";
            this.periodControl.PeriodLabelVisible = true;
            this.periodControl.ShowCurrentPeriod = false;
            this.periodControl.ShowTime = false;
            this.periodControl.Size = new System.Drawing.Size(350, 20);
            this.periodControl.TabIndex = 0;
            this.periodControl.VerticalLayout = false;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(253, 58);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(100, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkEditIgnoreNotClosedSessions
            // 
            this.checkEditIgnoreNotClosedSessions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanel.SetColumnSpan(this.checkEditIgnoreNotClosedSessions, 2);
            this.checkEditIgnoreNotClosedSessions.Location = new System.Drawing.Point(3, 29);
            this.checkEditIgnoreNotClosedSessions.Name = "checkEditIgnoreNotClosedSessions";
            this.checkEditIgnoreNotClosedSessions.Properties.Caption = "Ignore not closed cash register shifts";
            this.checkEditIgnoreNotClosedSessions.Size = new System.Drawing.Size(244, 19);
            this.checkEditIgnoreNotClosedSessions.TabIndex = 1;
            this.checkEditIgnoreNotClosedSessions.Checked = true;
            // 
            // checkedListBoxControlOperation
            // 
            this.tableLayoutPanel.SetColumnSpan(this.checkedListBoxControlOperation, 2);
            this.checkedListBoxControlOperation.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem(1, "Export for JDE", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem(2, "Export for Weekly Banking", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem(3, "Export for Optimize", System.Windows.Forms.CheckState.Checked)});
            this.checkedListBoxControlOperation.Location = new System.Drawing.Point(3, 87);
            this.checkedListBoxControlOperation.Name = "checkedListBoxControlOperation";
            this.checkedListBoxControlOperation.Size = new System.Drawing.Size(160, 61);
            this.checkedListBoxControlOperation.TabIndex = 6;
            // 
            // JdeIntegrationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.groupBoxTitle);
            this.Name = "JdeIntegrationControl";
            this.Size = new System.Drawing.Size(356, 262);
            ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl.Properties)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditIgnoreNotClosedSessions.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxControlOperation)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxTitle;
        private DevExpress.XtraEditors.SimpleButton buttonStartFull;
        private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl;
        private DevExpress.XtraEditors.LabelControl lblProgressBar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private UI.Common.PeriodControl periodControl;
        private DevExpress.XtraEditors.CheckEdit checkEditIgnoreNotClosedSessions;
        private DevExpress.XtraEditors.CheckedListBoxControl checkedListBoxControlOperation;
    }
}
