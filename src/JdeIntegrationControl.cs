/*
 * WinForms control that collects a date range, a flag for unclosed shifts and the chosen export
 * kinds, stores them in a reused ManualSettingsDto and passes it to the plugin. The run itself
 * happens on a thread-pool thread. The plugin's start and stop events are marshalled back to the
 * UI thread to switch the progress widgets. A success message appears only after a manual run
 * whose last import is not corrupted.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Brarovo.Framework.Common;
using DevExpress.XtraEditors.Controls;

namespace Brarovo.Integration.JDE
{
    public partial class JdeIntegrationControl : DevExpress.XtraEditors.XtraUserControl, IPluginControl
    {
        private const string SuccessOperationInfo = "Operation was successful";

        private JdeIntegrationPlugin plugin;
        private readonly ManualSettingsDto manualDto = new ManualSettingsDto();

        public JdeIntegrationControl()
        {
            UI.Common.BrarovoDateEdit.SubscribeOnCafeSetupChanged = false;
            plugin = null;
            InitializeComponent();
            periodControl.SetPeriod(Data.DatePeriod.CurrentDay);
        }

        public IPlugin Plugin
        {
            get { return plugin; }
            set
            {
                // Any plugin of another type leaves plugin null, and the getter then returns null.
                plugin = value as JdeIntegrationPlugin;
                if (plugin != null)
                {
                    // Removing the handlers before adding them means setting the same plugin twice
                    // does not attach them twice.
                    plugin.ProcessStarted -= ExportingStarted;
                    plugin.ProcessStopped -= ExportingStopped;
                    plugin.ProcessStarted += ExportingStarted;
                    plugin.ProcessStopped += ExportingStopped;
                }
            }
        }

        public DateTime DateFrom => periodControl.DateFrom;

        public DateTime DateTo => periodControl.DateTo;

        public void ExportingStarted(object sender, EventArgs args)
        {
            InvokeSetupProgressState(true);
        }

        public void ExportingStopped(object sender, EventArgs args)
        {
            InvokeSetupProgressState(false);
        }

        private void buttonStartFull_Click(object sender, System.EventArgs e)
        {
            Start();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            plugin.StopAction();
            // Disabled until the next start event turns it back on through
            // SetupProgressState(true).
            buttonCancel.Enabled = false;
        }

        private void Start()
        {
            manualDto.IsManual = true;
            manualDto.DateFrom = DateFrom;
            manualDto.DateTo = DateTo;
            manualDto.IgnoreNotClosedSessions = checkEditIgnoreNotClosedSessions.Checked;
            // The same DTO serves every run, so old entries are cleared before each one is added
            // again.
            manualDto.IntegrationTypesMap.Clear();
            foreach (CheckedListBoxItem item in checkedListBoxControlOperation.Items)
            {
                // Item values 1, 2 and 3 from the designer are cast to IntegrationTypes. Unchecked
                // items are still added, with the value false.
                var type = (IntegrationTypes) Enum.ToObject(typeof(IntegrationTypes), item.Value);
                manualDto.IntegrationTypesMap.Add(type, item.CheckState == CheckState.Checked);
            }
            plugin.InitUiSettings(manualDto);
            // Runs off the UI thread so the control stays responsive; DoRunProcess catches and
            // reports exceptions.
            ThreadPool.QueueUserWorkItem(DoRunProcess);
        }

        private void DoRunProcess(object state)
        {
            try
            {
                plugin.ForcedRunProcess();
            }
            catch (System.Exception ex)
            {
                UI.Common.Helpers.GuiUtil.ShowErrorMessage(this, "Error: " + ex.Message);
            }
        }

        private void SetupProgressState(bool isExportInProgress)
        {
            buttonCancel.Visible = buttonCancel.Enabled = isExportInProgress;
            marqueeProgressBarControl.Visible = lblProgressBar.Visible = isExportInProgress;
            buttonStartFull.Enabled = !isExportInProgress;
            if (!isExportInProgress)
            {
                // A run started by the plugin itself leaves IsManual false and shows no message.
                // Resetting the flag stops a later automatic stop from showing it.
                if (manualDto.IsManual && !plugin.IsLastImportCorrupted())
                {
                    UI.Common.Helpers.GuiUtil.ShowInfoMessage(this, SuccessOperationInfo);
                }
                manualDto.IsManual = false;
            }
            Refresh();
        }

        private void InvokeSetupProgressState(bool isExportInProgress)
        {
            // The plugin may raise its events on a worker thread. BeginInvoke queues the update on
            // the UI thread without blocking that worker.
            BeginInvoke(new SetupExportState(SetupProgressState), isExportInProgress);
        }

        /// <summary>
        /// Returning null gives a remoting lease that never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private delegate void SetupExportState(bool isExportInProgress);

    }
}
