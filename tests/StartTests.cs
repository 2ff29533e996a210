/*
 * Tests the scheduled path, in which RunOnce runs the plugin as the timer would. With OnlyManual
 * false, one run writes the JDE lines, the weekly banking tenders and the employees, and saves its
 * progress. With OnlyManual true, nothing is written or saved, and a plugin with no stored
 * settings still starts without a NullReferenceException.
 */
using System;
using System.Linq;
using Brarovo.Common;
using Brarovo.Data;
using Brarovo.Integration.JDE.Settings;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class StartTests
    {
        /// <summary>
        /// (DayOfWeek + 6) % 7 counts days since Monday, so Wednesday gives 2 and LastWeek is today
        /// minus 9. Sunday gives 6 and minus 13; both land on the previous week's Monday.
        /// </summary>
        private static readonly DateTime LastWeek = DateTime.Today.AddDays(-7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);

        public StartTests()
        {
            Host.Reset();
        }

        private static JdeIntegrationPlugin PluginWithLastWeeksSales(string onlyManual)
        {
            var store = Host.Store(Host.Department("101"));
            foreach (var day in new[] { LastWeek, LastWeek.AddDays(2) })
            {
                // The order number is the day of the month. Each day gets a cash session with
                // CloseDate set, since the weekly banking export reports sessions without one.
                Host.Order(store, day, day.Day, 100, nds: 20, payments: ("Cash", 100m));
                EntityManager.INSTANCE.Add(new CashSession { Number = day.Day, OperDay = day, OpenDate = day, CloseDate = day.AddHours(20) });
            }
            EntityManager.INSTANCE.Add(new User { Employee = true, FirstName = "Ann", LastName = "Smith", Revision = 5,
                MainRole = new Role { NameLocal = "Cook" }, PreferredDepartment = store.DepartmentEntity });
            // Both progress dates sit one day before LastWeek, so the first scheduled run still
            // has last week's sales ahead of it.
            var before = LastWeek.AddDays(-1).ToString("MM/dd/yyyy");
            return Host.CreatePlugin($"JDEDepartments='101' WBDepartments='101' UserDepartments='101' WBPaymentTypes='Cash|1' " +
                                     $"NextJdeDate='{before}' LastWbDate='{before}' OnlyManual='{onlyManual}'");
        }

        [Fact]
        public void ScheduledRunExportsEverythingAndSavesItsProgress()
        {
            var plugin = PluginWithLastWeeksSales("False");

            Host.RunOnce(plugin);

            // 10 is 2 sale days times 5 JDE lines, and 2 is one cash tender row per day.
            Assert.Equal(10, Host.Count("jde", "f0911z1"));
            Assert.Equal(2, Host.Count("wb", "weekly_bank_tenders_stg1"));
            Assert.Equal(1, Host.Count("wb", "braratro_employee_import_stg1"));
            var saved = new JdeIntegrationSettings();
            saved.Load(plugin.SavedSettings);
            // The saved revision is the added user's Revision, 5.
            Assert.Equal(5, saved.LastUserRevision);
            Assert.True(saved.NextJdeDate > DateTime.Today);
            Assert.True(saved.LastWbDate > DateTime.Today);
        }

        [Fact]
        public void OnlyManualScheduledRunDoesNothing()
        {
            var plugin = PluginWithLastWeeksSales("True");

            Host.RunOnce(plugin);

            Assert.Equal(0, Host.Count("jde", "f0911z1") + Host.Count("wb", "weekly_bank_tenders_stg1") + Host.Count("wb", "braratro_employee_import_stg1"));
            // A null SavedSettings shows that the skipped run saved no progress.
            Assert.Null(plugin.SavedSettings);
        }

        [Fact]
        public void PluginWithoutStoredSettingsStartsAndRuns()
        {
            // The edition starts as Single while the current node is a chain node, and after the
            // run it is Chain.
            Edition.CurrentEdition = BackVisualizationMode.Single;
            EntityManager.INSTANCE.Add(new ServerInstance { CurrentNode = new ServerNode { Chain = true } });
            var plugin = new JdeIntegrationPlugin();
            var errors = new System.Collections.Generic.List<Exception>();
            plugin.OnError += (sender, e) => errors.Add(e.GetException());

            Host.RunOnce(plugin);

            Assert.Equal(BackVisualizationMode.Chain, Edition.CurrentEdition);
            // Other errors may be collected here; only NullReferenceException is ruled out.
            Assert.DoesNotContain(errors, e => e is NullReferenceException);
        }
    }
}
