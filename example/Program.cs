// The host's part and no more: fills the stand-in back office from data.json, gives the plug-in
// settings.xml, starts it and lets its timer run the scheduled export once, then writes the
// settings it saved back to settings.xml. With --panel it opens the plug-in's control panel and
// its settings in a property grid instead, and writes the settings back when the window closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE;
using Brarovo.IntegrationPlugin;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;

namespace Example
{
    public class BackOfficeData
    {
        public List<DepartmentEntity> Departments { get; set; }
        public List<Store> Stores { get; set; }
        public List<User> Users { get; set; }
        public List<CashSession> Sessions { get; set; }
        public List<ExternalOrderDocumentPreviewItem> Orders { get; set; }
        public List<StockBalance> Balances { get; set; }
        public ServerInstance Server { get; set; }
    }

    public static class Program
    {
        private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        private static readonly string SettingsPath = Path.Combine(Folder, "settings.xml");

        [STAThread]
        public static void Main(string[] args)
        {
            // The Oracle client looks up net service names in the tnsnames.ora of this folder.
            Environment.SetEnvironmentVariable("TNS_ADMIN", Environment.GetEnvironmentVariable("TNS_ADMIN") ?? Folder);
            BasicConfigurator.Configure();
            var repository = (Hierarchy)LogManager.GetRepository();
            repository.Root.Level = Level.Info;
            ((Logger)repository.GetLogger("NHibernate")).Level = Level.Error;

            var data = JsonConvert.DeserializeObject<BackOfficeData>(File.ReadAllText(Path.Combine(Folder, "data.json")));
            EntityManager.INSTANCE.Add(data.Departments.ToArray());
            EntityManager.INSTANCE.Add(data.Stores.ToArray());
            EntityManager.INSTANCE.Add(data.Users.ToArray());
            EntityManager.INSTANCE.Add(data.Sessions.ToArray());
            EntityManager.INSTANCE.Add(data.Orders.ToArray());
            EntityManager.INSTANCE.Add(data.Balances.ToArray());
            EntityManager.INSTANCE.Add(data.Server);

            var plugin = new JdeIntegrationPlugin();
            plugin.LoadSettings(File.ReadAllText(SettingsPath));
            if (args.Length > 0 && args[0] == "--panel")
                ShowPanel(plugin);
            else
                RunScheduledOnce(plugin);
        }

        private static void RunScheduledOnce(JdeIntegrationPlugin plugin)
        {
            using (var stopped = new ManualResetEventSlim())
            {
                plugin.ProcessStopped += (sender, e) =>
                {
                    plugin.Stop();
                    stopped.Set();
                };
                plugin.Start(1, TimeSpan.FromSeconds(1));
                stopped.Wait();
            }
            if (plugin.SavedSettings != null)
                WriteSettings(plugin.SavedSettings);
        }

        private static void ShowPanel(JdeIntegrationPlugin plugin)
        {
            plugin.Start(1, Timeout.InfiniteTimeSpan);
            var panel = (Control)Activator.CreateInstance(plugin.GetControlPanelType());
            ((IPluginControl)panel).Plugin = RemotingHelper.Connect<IPlugin>(1);
            var designedWidth = panel.Width;
            panel.Dock = DockStyle.Fill;
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = plugin.Settings };
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(panel);
            split.Panel2.Controls.Add(grid);
            var form = new Form { Text = plugin.DisplayName, Width = 900, Height = 600 };
            form.Controls.Add(split);
            // Once the window has its size, the control panel gets its designed width.
            form.Load += (sender, e) => split.SplitterDistance = designedWidth;
            form.FormClosed += (sender, e) => WriteSettings(((IntegrationSettings)plugin.Settings).GetSettingsAsString());
            Application.Run(form);
        }

        private static void WriteSettings(string settingsXml)
        {
            File.WriteAllText(SettingsPath, XDocument.Parse(settingsXml).ToString() + Environment.NewLine);
        }
    }
}
