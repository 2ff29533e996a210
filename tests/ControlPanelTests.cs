/*
 * Drives the plug-in's control panel the way a user would. Each test builds a back office first:
 * department 101, one store, a 100 cash order and a closed cash session on Monday 9 and Tuesday 10
 * November 2026, and one employee. It then starts the plug-in and puts a JdeIntegrationControl,
 * wired to it through a remoting proxy, on a shown form. Export fills in the panel's period and
 * export list, clicks Export and pumps the message loop until the run reports back. The tests then
 * check the databases and the buttons. xUnit builds a new instance for every test and calls
 * Dispose after it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.IntegrationPlugin;
using Brarovo.UI.Common;
using Brarovo.UI.Common.Helpers;
using DevExpress.XtraEditors;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class ControlPanelTests : IDisposable
    {
        private static readonly DateTime Monday = new DateTime(2026, 11, 9);
        private readonly JdeIntegrationPlugin plugin;
        private readonly JdeIntegrationControl control;
        private readonly Form form = new Form();
        /// <summary>
        /// Static so that every test instance starts its plug-in under a new id, 101 for the first,
        /// and connects its proxy to that id.
        /// </summary>
        private static int lastPluginId = 100;

        public ControlPanelTests()
        {
            Host.Reset();
            GuiUtil.ShowDialogs = false;
            var store = Host.Store(Host.Department("101"));
            foreach (var day in new[] { Monday, Monday.AddDays(1) })
            {
                Host.Order(store, day, day.Day, 100, payments: ("Cash", 100m));
                EntityManager.INSTANCE.Add(new CashSession { Number = day.Day, OperDay = day, OpenDate = day, CloseDate = day.AddHours(20) });
            }
            EntityManager.INSTANCE.Add(new User { Employee = true, FirstName = "Ann", LastName = "Smith", Revision = 5,
                MainRole = new Role { NameLocal = "Cook" }, PreferredDepartment = store.DepartmentEntity });
            plugin = Host.CreatePlugin("JDEDepartments='101' WBDepartments='101' UserDepartments='101' WBPaymentTypes='Cash|1'");
            // The host starts the plug-in and hands its control panel a proxy through IPC.
            var pluginId = ++lastPluginId;
            // RunOnce passes 50 ms to let the timer run; the infinite interval here leaves the
            // runs to the panel's Export button.
            plugin.Start(pluginId, Timeout.InfiniteTimeSpan);
            control = new JdeIntegrationControl { Plugin = RemotingHelper.Connect<IPlugin>(pluginId) };
            form.Controls.Add(control);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            plugin.Stop();
        }

        /// <summary>
        /// Checks the direct children of parent (the panel by default) first, then descends into
        /// each child in turn and returns the first hit; gives null when nothing matches.
        /// </summary>
        private T Find<T>(Func<T, bool> match = null, Control parent = null) where T : Control
        {
            var controls = (parent ?? control).Controls.Cast<Control>().ToList();
            return controls.OfType<T>().FirstOrDefault(c => match == null || match(c))
                   ?? controls.Select(c => Find(match, c)).FirstOrDefault(c => c != null);
        }

        /// <summary>Chooses the period and the exports, presses Export and waits for the run's message.</summary>
        private void Export(DateTime from, DateTime to, params int[] checkedItems)
        {
            var period = Find<PeriodControl>();
            period.DateFrom = from;
            period.DateTo = to;
            var list = Find<CheckedListBoxControl>();
            for (var i = 0; i < list.Items.Count; i++)
                list.SetItemChecked(i, checkedItems.Contains(i));
            // Clears the last message so the loop below waits for the one this run shows.
            GuiUtil.ShowInfoMessage(null, null);
            Find<SimpleButton>(b => b.Text == "Export").PerformClick();
            var until = DateTime.Now.AddMinutes(2);
            // Polls for up to two minutes; DoEvents keeps the form's message loop turning, so work
            // sent to the panel's thread, such as the Invoke in the cancel test, can run.
            while (GuiUtil.LastMessage == null && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Equal("Operation was successful", GuiUtil.LastMessage);
        }

        [Fact]
        public void ExportButtonRunsOnlyTheCheckedExportsForTheChosenPeriod()
        {
            // Only Tuesday 10 November and only the export at index 1 are chosen, so one tenders
            // row for 11-10 is expected and the JDE and employee tables stay empty.
            Export(Monday.AddDays(1), Monday.AddDays(1), 1);

            Assert.Equal(new[] { "11-10" }, Host.Rows("wb", "SELECT to_char(business_date, 'MM-DD') FROM weekly_bank_tenders_stg1").Select(r => r[0]));
            Assert.Equal(0, Host.Count("jde", "f0911z1") + Host.Count("wb", "braratro_employee_import_stg1"));
            Assert.True(Find<SimpleButton>(b => b.Text == "Export").Enabled);
            Assert.False(Find<SimpleButton>(b => b.Text == "Cancel").Visible);
        }

        [Fact]
        public void CancelFromTheRunsStartWritesNothingAndTheNextRunGoesNormally()
        {
            // Invoke runs the click on the panel's thread, which Export's DoEvents loop keeps
            // serving while the run is under way.
            EventHandler cancel = (sender, e) => control.Invoke(new Action(() => Find<SimpleButton>(b => b.Text == "Cancel").PerformClick()));
            plugin.ProcessStarted += cancel;
            Export(Monday, Monday, 2);
            Assert.Equal(0, Host.Count("wb", "braratro_employee_import_stg1"));

            // With the handler removed the same export writes the one employee, so the cancelled
            // run did not stop the next.
            plugin.ProcessStarted -= cancel;
            Export(Monday, Monday, 2);
            Assert.Equal(1, Host.Count("wb", "braratro_employee_import_stg1"));
        }
    }
}
