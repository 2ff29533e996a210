// Stand-in for the host's integration plug-in framework (Brarovo.IntegrationPlugin and the pieces
// around it): the plug-in base class that the host loads, starts and runs on a timer, its settings
// base, IPC registration and client notifications. Not the host's code: written from the
// plug-in's calls only; notifications only write to the log, IPC stays within the process.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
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

    /// <summary>
    /// Publishes a started plug-in over an IPC channel of this process, so that its control
    /// panel reaches it as it does in the host: through a proxy, with arguments copied.
    /// </summary>
    public static class RemotingHelper
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(RemotingHelper));
        private static readonly string ChannelName = "brarovo-plugins-" + Process.GetCurrentProcess().Id;

        /// <summary>The plug-in the host is starting; its registration publishes this instance.</summary>
        internal static MarshalByRefObject Starting { get; set; }

        public static void RegisterSingletonObjectForUsingThroughIpc<TObject, TInterface>(int pluginId)
        {
            lock (ChannelName)
            {
                if (ChannelServices.GetChannel(ChannelName) == null)
                {
                    var properties = new Hashtable { { "name", ChannelName }, { "portName", ChannelName } };
                    var serverSink = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
                    ChannelServices.RegisterChannel(new IpcChannel(properties, null, serverSink), false);
                }
            }
            RemotingServices.Marshal(Starting, "plugin-" + pluginId);
            logWrapper.Log.InfoFormat("IPC: {0} registered as {1} for plug-in {2}", typeof(TObject).Name,
                typeof(TInterface).Name, pluginId);
        }

        /// <summary>The host's side: a proxy of the plug-in registered under the id.</summary>
        public static TInterface Connect<TInterface>(int pluginId)
        {
            return (TInterface)Activator.GetObject(typeof(TInterface), $"ipc://{ChannelName}/plugin-{pluginId}");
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

        public abstract Type GetControlPanelType();

        /// <summary>Registers the plug-in, starts it and runs its periodical process every period.</summary>
        public void Start(int pluginId, TimeSpan period)
        {
            RemotingHelper.Starting = this;
            RegisterSingletonObjectForUsingThroughIpc(pluginId);
            OnStart();
            timer = new Timer(state => RunScheduled(period), null, period, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            RemotingServices.Disconnect(this);
        }

        public override object InitializeLifetimeService()
        {
            return null;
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
