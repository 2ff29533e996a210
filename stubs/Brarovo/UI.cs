// Stand-in for the host's common UI controls (Brarovo.UI.Common): the period picker of the
// control panel, the date editor flag and the message helpers. Not the host's code: written
// from the plug-in's calls only, on plain WinForms controls.
using System;
using System.Windows.Forms;
using Brarovo.Data;
using log4net;

namespace Brarovo.UI.Common
{
    public class BrarovoDateEdit : DateTimePicker
    {
        public static bool SubscribeOnCafeSetupChanged { get; set; } = true;
    }

    /// <summary>Two date editors, from and to, in one row.</summary>
    public class PeriodControl : UserControl
    {
        private readonly Label periodLabel = new Label { Text = "Period:", AutoSize = true };
        private readonly BrarovoDateEdit dateFromEdit = new BrarovoDateEdit { Format = DateTimePickerFormat.Short, Width = 110 };
        private readonly BrarovoDateEdit dateToEdit = new BrarovoDateEdit { Format = DateTimePickerFormat.Short, Width = 110 };

        public PeriodControl()
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            panel.Controls.AddRange(new Control[] { periodLabel, dateFromEdit, dateToEdit });
            Controls.Add(panel);
        }

        public bool CurrentPeriodOnly { get; set; }

        public bool CustomPeriodsVisible { get; set; }

        public bool ShowCurrentPeriod { get; set; }

        public bool VerticalLayout { get; set; }

        public bool PeriodLabelVisible
        {
            get { return periodLabel.Visible; }
            set { periodLabel.Visible = value; }
        }

        public bool ShowTime
        {
            get { return dateFromEdit.Format == DateTimePickerFormat.Long; }
            set { dateFromEdit.Format = dateToEdit.Format = value ? DateTimePickerFormat.Long : DateTimePickerFormat.Short; }
        }

        public DateTime DateFrom
        {
            get { return dateFromEdit.Value; }
            set { dateFromEdit.Value = value; }
        }

        public DateTime DateTo
        {
            get { return dateToEdit.Value; }
            set { dateToEdit.Value = value; }
        }

        public bool DateFromEnabled
        {
            get { return dateFromEdit.Enabled; }
            set { dateFromEdit.Enabled = value; }
        }

        public bool DateToEnabled
        {
            get { return dateToEdit.Enabled; }
            set { dateToEdit.Enabled = value; }
        }

        public DateTime DateFromMinValue
        {
            get { return dateFromEdit.MinDate; }
            set { dateFromEdit.MinDate = value; }
        }

        public DateTime DateFromMaxValue
        {
            get { return dateFromEdit.MaxDate; }
            set { dateFromEdit.MaxDate = value; }
        }

        public DateTime DateToMinValue
        {
            get { return dateToEdit.MinDate; }
            set { dateToEdit.MinDate = value; }
        }

        public DateTime DateToMaxValue
        {
            get { return dateToEdit.MaxDate; }
            set { dateToEdit.MaxDate = value; }
        }

        public void SetPeriod(DatePeriod period)
        {
            if (period == DatePeriod.CurrentDay)
                DateFrom = DateTo = DateTime.Today;
        }
    }
}

namespace Brarovo.UI.Common.Helpers
{
    /// <summary>Writes each message to the log and, unless ShowDialogs is off, shows it in a message box.</summary>
    public static class GuiUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(GuiUtil));

        public static bool ShowDialogs { get; set; } = true;

        public static string LastMessage { get; private set; }

        public static void ShowInfoMessage(Control owner, string message)
        {
            Show(owner, message, MessageBoxIcon.Information);
        }

        public static void ShowErrorMessage(Control owner, string message)
        {
            Show(owner, message, MessageBoxIcon.Error);
        }

        private static void Show(Control owner, string message, MessageBoxIcon icon)
        {
            LastMessage = message;
            log.Info(message);
            if (ShowDialogs)
                MessageBox.Show(owner, message, Application.ProductName, MessageBoxButtons.OK, icon);
        }
    }
}
