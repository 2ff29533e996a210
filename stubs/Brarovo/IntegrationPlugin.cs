// Stand-in for the host's integration plug-in framework (Brarovo.IntegrationPlugin and the pieces
// around it): the plug-in base class that the host loads, starts and runs on a timer, its settings
// base, IPC registration and client notifications. Not the host's code: written from the
// plug-in's calls only; IPC and notifications only write to the log.
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Brarovo.Framework.Common;

namespace Brarovo.Common
{
    public enum BackVisualizationMode
    {
        Single,
        Chain
    }

    public static class Edition
    {
        public static BackVisualizationMode CurrentEdition { get; set; }
    }
}

namespace Brarovo.UI.Common.BackgroundTask
{
    public interface IWorkerState
    {
        bool CancellationPending { get; }
    }
}

namespace Brarovo.IntegrationPlugin
{
    [Serializable]
    public abstract class BasePluginSettings
    {
    }

    /// <summary>Settings kept as an XML document that Load reads and GetSettingsAsString writes.</summary>
    [Serializable]
    public class IntegrationSettings : BasePluginSettings
    {
        private XmlDocument document = CreateDefaultDocument();

        public void Load(string settingsXml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(settingsXml);
            document = doc;
            Load(doc.DocumentElement);
        }

        public virtual void Load(XmlNode settingsNode)
        {
        }

        public virtual void Save(XmlNode settingsNode)
        {
        }

        public string GetSettingsAsString()
        {
            Save(document.DocumentElement);
            return document.OuterXml;
        }

        private static XmlDocument CreateDefaultDocument()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("settings"));
            return doc;
        }
    }

    public enum ProblemSeverity
    {
        INFO,
        WARNING,
        ERROR
    }

    public static class IntegrationNotificationHelper
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(IntegrationNotificationHelper));

        public static void SendClientNotification(IntegrationSettings settings, ProblemSeverity severity, bool sendEmail,
            string subject, string source, Exception ex)
        {
            logWrapper.Log.WarnFormat("Notification {0} from {1}: {2} - {3}", severity, source, subject, ex.Message);
        }
    }

    public static class RemotingHelper
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(RemotingHelper));

        public static void RegisterSingletonObjectForUsingThroughIpc<TObject, TInterface>(int pluginId)
        {
            logWrapper.Log.InfoFormat("IPC: {0} registered as {1} for plug-in {2}", typeof(TObject).Name,
                typeof(TInterface).Name, pluginId);
        }
    }

    /// <summary>
    /// What the host loads: Start registers it for IPC, calls OnStart and runs the periodical
    /// process on a timer; every run, timer or forced, is wrapped in ProcessStarted and
    /// ProcessStopped.
    /// </summary>
    public abstract class BaseIntegrationPlugin : MarshalByRefObject, IPlugin
    {
        protected readonly LogWrapper logWrapper;
        private Timer timer;

        protected BaseIntegrationPlugin()
        {
            logWrapper = new LogWrapper(GetType());
        }

        public event EventHandler ProcessStarted;

        public event EventHandler ProcessStopped;

        public event EventHandler<ErrorEventArgs> OnError;

        public abstract BasePluginSettings Settings { get; set; }

        public abstract string DisplayName { get; }

        /// <summary>The settings string the plug-in last saved, as the host keeps it.</summary>
        public string SavedSettings { get; private set; }

        public abstract void LoadSettings(string settingsXml);

        public virtual Type GetControlPanelType()
        {
            return null;
        }

        /// <summary>Registers the plug-in, starts it and runs its periodical process every period.</summary>
        public void Start(int pluginId, TimeSpan period)
        {
            RegisterSingletonObjectForUsingThroughIpc(pluginId);
            OnStart();
            timer = new Timer(state => RunScheduled(period), null, period, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void ForcedRunProcess()
        {
            RunProcess();
        }

        protected virtual void OnStart()
        {
        }

        protected abstract void RunPeriodicalProcess();

        protected abstract void RegisterSingletonObjectForUsingThroughIpc(int pluginId);

        protected void SavePluginSettings(string settingsXml)
        {
            SavedSettings = settingsXml;
        }

        protected void RefreshSettings()
        {
            if (SavedSettings != null)
                LoadSettings(SavedSettings);
        }

        protected void RaiseOnErrorEvent(Exception ex)
        {
            logWrapper.Log.Error(DisplayName + ": " + ex.Message, ex);
            OnError?.Invoke(this, new ErrorEventArgs(ex));
        }

        /// <summary>Runs the process, then sets the timer for the next run, so runs never overlap.</summary>
        private void RunScheduled(TimeSpan period)
        {
            RunProcess();
            timer?.Change(period, Timeout.InfiniteTimeSpan);
        }

        private void RunProcess()
        {
            ProcessStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                RunPeriodicalProcess();
            }
            catch (Exception ex)
            {
                RaiseOnErrorEvent(ex);
            }
            finally
            {
                ProcessStopped?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
