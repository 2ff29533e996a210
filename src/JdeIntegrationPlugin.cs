/*
 * Runs the periodic export as a plugin. Each run builds an ExportManager from the stored settings.
 * It then runs either a manual export requested from the UI or, unless only manual runs are
 * allowed, an automatic export from the saved dates. Progress from an automatic run is written
 * back to the settings and only ever moves forward. Errors, thrown or collected by ExportManager,
 * set the corrupted flag and are reported through the error event and a client notification.
 */
using System;
using System.Linq;
using Brarovo.Common;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.Integration.JDE.Engine;
using Brarovo.IntegrationPlugin;
using Brarovo.UI.Common.BackgroundTask;

namespace Brarovo.Integration.JDE
{
    /// <summary>
    /// Плагин
    /// </summary>
    public class JdeIntegrationPlugin : BaseIntegrationPlugin, IWorkerState
    {
        /// <summary>
        /// Replaced as a whole through the Settings setter, whose cast throws InvalidCastException
        /// for any other settings type.
        /// </summary>
        private Settings.JdeIntegrationSettings settings = new Settings.JdeIntegrationSettings();

        /// <summary>
        /// Set by InitUiSettings and read by the next run; its IsManual flag is cleared after each
        /// run, so a manual request runs once.
        /// </summary>
        private ManualSettingsDto manualDto;

        /// <summary>
        /// Read through IWorkerState by consumers such as NHibernateSession.SaveOrUpdate; set by
        /// StopAction and cleared when ExportData ends a run.
        /// </summary>
        public bool CancellationPending { get; set; }

        public override BasePluginSettings Settings
        {
            get { return settings; }
            set { settings = (Settings.JdeIntegrationSettings)value; }
        }

        public override string DisplayName
        {
            get { return PluginName; }
        }

        public string JdeConnectionString
        {
            get
            {
                // Rebuilt on every read, so edited Oracle settings take effect on the next export.
                return OracleManager.CreateConnectionString(settings.JDEOracleDataSource, settings.JDEOracleUserId,
                    settings.JDEOraclePass);
            }
        }

        public string WbConnectionString
        {
            get
            {
                return OracleManager.CreateConnectionString(settings.WBOracleDataSource, settings.WBOracleUserId,
                    settings.WBOraclePass);
            }
        }

        private const string EmailSubject = "JDE export error";
        private const string ExportingDataStr = "Exporting data";
        private const string StartedStr = " started";
        private const string FinishedStr = " finished";
        private const string ErrorStr = " error: ";
        private const string DotStr = ".";

        internal const string TransferType = "JDEIntegration";
        internal const string PluginName = "JDE export";

        /// <summary>
        /// Cleared at the start of each export attempt and set by HandleError.
        /// </summary>
        private bool isLastImportCorrupted;
        public bool IsLastImportCorrupted()
        {
            return isLastImportCorrupted;
        }

        /// <summary>
        /// запуск плагина интеграции
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // Only the first ServerInstance is checked, and a null server leaves the edition
            // unchanged.
            var server = EntityManager.INSTANCE.GetAll<ServerInstance>().FirstOrDefault();
            if (server?.CurrentNode.Chain == true)
                Common.Edition.CurrentEdition = Common.BackVisualizationMode.Chain;
            settings.InitData();
            RefreshSettings();
        }

        /// <summary>
        /// процесс выгрузки данных
        /// </summary>
        protected override void RunPeriodicalProcess()
        {
            // Locking on the instance keeps two periodic runs from exporting at once.
            // InitUiSettings and StopAction take no lock, so they can act during a run.
            lock (this)
            {
                ExportData();
            }
        }

        /// <summary>
        /// метод запуска экспорта данных
        /// </summary>
        private void ExportData()
        {
            // The start is logged before the connection check, so a skipped run logs a start
            // without a finish.
            logWrapper.Log.InfoFormat(ExportingDataStr + StartedStr + DotStr);
            var isManual = false;
            if (!ServerSession.IsConnected)
                return;
            // Created before the try so that the finally block can read IntegrationErrors.
            var exportManager = new ExportManager(
                new ExportSettings(
                    JdeConnectionString,
                    WbConnectionString,
                    settings.JDEDepartmentList,
                    settings.WBDepartmentList,
                    settings.UserDepartmentList,
                    settings.ForecastServer,
                    settings.ForecastServerLogin,
                    settings.ForecastServerPassword,
                    settings.InvAccountToGroups),
                settings.LastUserRevision,
                settings.TenderTypes,
                this);
            try
            {
                if (manualDto != null)
                    isManual = manualDto.IsManual;
                isLastImportCorrupted = false;
                if (isManual)
                {
                    // DateFrom fills the first two date parameters. The three flags come from
                    // IntegrationTypesMap, whose indexer throws KeyNotFoundException for a missing
                    // type; the catch below then reports it.
                    exportManager.ExportManual(manualDto.DateFrom, manualDto.DateFrom, manualDto.DateTo,
                        manualDto.IgnoreNotClosedSessions, manualDto.IntegrationTypesMap[IntegrationTypes.JDE],
                        manualDto.IntegrationTypesMap[IntegrationTypes.WeeklyBanking],
                        manualDto.IntegrationTypesMap[IntegrationTypes.Optimize], true);
                }
                else
                {
                    if (!settings.OnlyManual.GetValueOrDefault())
                    {
                        // The flag is true only when IgnoreClosedSessions has a value and that
                        // value is true.
                        exportManager.Export(settings.NextJdeDate, settings.LastWbDate,
                            settings.IgnoreClosedSessions.HasValue && settings.IgnoreClosedSessions.GetValueOrDefault());
                        // Only automatic runs write progress back; a manual run leaves the saved
                        // dates and revision as they were.
                        this.SaveSettings(exportManager.LastUserRevision, exportManager.JdeDate, exportManager.WbDate);
                    }
                }
            }
            catch (Exception ex)
            {
                logWrapper.Log.ErrorFormat(ExportingDataStr + ErrorStr + ex.Message);
                this.HandleError(ex);
            }
            finally
            {
                // Errors the manager collected without throwing are merged into one exception, one
                // message per line. They are reported even after a run that threw nothing.
                if (exportManager.IntegrationErrors.Any())
                {
                    this.HandleError(new Exception(string.Join(Environment.NewLine,
                        exportManager.IntegrationErrors.Select(ex => ex.Message))));
                }
                // Cleared here so that a stop request ends only the current run.
                CancellationPending = false;
                if (manualDto != null)
                {
                    manualDto.IsManual = false;
                }
            }
            logWrapper.Log.InfoFormat(ExportingDataStr + FinishedStr + DotStr);
        }

        /// <summary>
        /// Each stored value only moves forward. With LastUserRevision 10, a new value of 12 is
        /// stored and a new value of 8 is ignored. Settings are saved and refreshed only if at
        /// least one value changed.
        /// </summary>
        private void SaveSettings(int lastUserRevision, DateTime nextJdeDate, DateTime lastWbDate)
        {
            var isChanged = false;
            if (settings.LastUserRevision < lastUserRevision)
            {
                logWrapper.Log.InfoFormat("Current - LastUserRevision: {0}, new - LastUserRevision: {1}",
                    settings.LastUserRevision,
                    lastUserRevision);
                settings.LastUserRevision = lastUserRevision;
                isChanged = true;
            }
            if (settings.NextJdeDate < nextJdeDate)
            {
                logWrapper.Log.InfoFormat("Current - NextJdeDate: {0}, new - NextJdeDate: {1}",
                    settings.NextJdeDate,
                    nextJdeDate);
                settings.NextJdeDate = nextJdeDate;
                isChanged = true;
            }
            if (settings.LastWbDate < lastWbDate)
            {
                logWrapper.Log.InfoFormat("Current - LastWbDate: {0}, new - LastWbDate: {1}",
                    settings.LastWbDate,
                    lastWbDate);
                settings.LastWbDate = lastWbDate;
                isChanged = true;
            }
            if (isChanged)
            {
                SavePluginSettings(settings.GetSettingsAsString());
                RefreshSettings();

                logWrapper.Log.Info("Settings saved successfully.");
            }
        }

        /// <summary>
        /// метод загрузки настроек
        /// </summary>
        /// <param name="settingsXml"></param>
        public override void LoadSettings(string settingsXml)
        {
            settings.Load(settingsXml);
        }

        /// <summary>
        /// метод получения типа  для панели администрирования
        /// </summary>
        /// <returns></returns>
        public override Type GetControlPanelType()
        {
            return typeof(JdeIntegrationControl);
        }

        /// <summary>
        /// метод регистрации объекта для дальнейшей обработки запросов через протокол IPC
        /// </summary>
        protected override void RegisterSingletonObjectForUsingThroughIpc(int pluginId)
        {
            RemotingHelper.RegisterSingletonObjectForUsingThroughIpc<JdeIntegrationPlugin, IPlugin>(pluginId);
        }

        /// <summary>
        /// Stores the DTO by reference. The next periodic run reads it and, if IsManual is set,
        /// runs a manual export instead of the automatic one.
        /// </summary>
        public void InitUiSettings(ManualSettingsDto dto)
        {
            this.manualDto = dto;
        }

        /// <summary>
        /// Only raises the flag, which takes effect wherever CancellationPending is checked.
        /// </summary>
        public void StopAction()
        {
            CancellationPending = true;
        }

        /// <summary>
        /// Called for a thrown exception and for the merged IntegrationErrors, so one run can
        /// report twice. Each call marks the last import corrupted, raises the error event and
        /// sends a notification with EmailSubject.
        /// </summary>
        private void HandleError(Exception ex)
        {
            isLastImportCorrupted = true;
            RaiseOnErrorEvent(ex);
            IntegrationNotificationHelper.SendClientNotification(settings, ProblemSeverity.ERROR, true, EmailSubject,
                nameof(JdeIntegrationPlugin), ex);
        }
    }
}
