using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE.Settings;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// WBPaymentTypes holds Name|Number pairs separated by ';'. The ji element maps each
        /// inventory account key to a ';'-separated list of groups.
        /// </summary>
        private const string Xml =
            "<settings><ph TNSFileName='tnsnames.ora' IgnoreClosedSessions='True' JDEDepartments='101;102' " +
            "JDEOracleDataSource='127.0.0.1:5432/jde' JDEOracleUserId='jde' JDEOraclePass='p1' " +
            "ForecastServer='http://127.0.0.1:1' ForecastServerLogin='fl' ForecastServerPass='fp' WBDepartments='101' " +
            "WBOracleDataSource='127.0.0.1:5432/wb' WBOracleUserId='wb' WBOraclePass='p2' WBPaymentTypes='Cash|1;Card|2' " +
            "UserDepartments='102' LastUserRevision='7' NextJdeDate='12/07/2026 00:00:00' LastWbDate='12/06/2026 05:00:00' " +
            "OnlyManual='True'><ji SFood='Food;Meat' CStock='Drinks' /></ph></settings>";

        [Fact]
        public void SavedSettingsLoadBackWithTheSameValues()
        {
            var settings = new JdeIntegrationSettings();
            settings.Load(Xml);
            var reloaded = new JdeIntegrationSettings();
            // Loading the string the first instance produces, then checking both instances in one
            // loop, shows the serialized form keeps every value.
            reloaded.Load(settings.GetSettingsAsString());

            foreach (var s in new[] { settings, reloaded })
            {
                Assert.Equal("tnsnames.ora", s.TNSFileName);
                Assert.True(s.IgnoreClosedSessions);
                Assert.True(s.OnlyManual);
                Assert.Equal(new[] { "101", "102" }, s.JDEDepartmentList);
                Assert.Equal("127.0.0.1:5432/jde|jde|p1", $"{s.JDEOracleDataSource}|{s.JDEOracleUserId}|{s.JDEOraclePass}");
                Assert.Equal("http://127.0.0.1:1|fl|fp", $"{s.ForecastServer}|{s.ForecastServerLogin}|{s.ForecastServerPassword}");
                Assert.Equal("127.0.0.1:5432/wb|wb|p2", $"{s.WBOracleDataSource}|{s.WBOracleUserId}|{s.WBOraclePass}");
                Assert.Equal(new[] { "101" }, s.WBDepartmentList);
                Assert.Equal(new[] { "102" }, s.UserDepartmentList);
                // Each Name|Number entry comes back as "Number:Name" in the order of the
                // attribute, so "Cash|1;Card|2" gives "1:Cash; 2:Card".
                Assert.Equal("1:Cash; 2:Card", string.Join("; ", s.TenderTypes));
                Assert.Equal(7, s.LastUserRevision);
                // The date attribute reads month first, so '12/07/2026' is 7 December.
                Assert.Equal(new System.DateTime(2026, 12, 7), s.NextJdeDate);
                Assert.Equal(new System.DateTime(2026, 12, 6, 5, 0, 0), s.LastWbDate);
                Assert.Equal(new[] { "Food", "Meat" }, s.InvAccountToGroups["SFood"]);
                Assert.Equal(new[] { "Drinks" }, s.InvAccountToGroups["CStock"]);
            }

            // Reloading after a removal checks that dropped keys disappear from the output rather
            // than surviving from earlier loads.
            settings.InvAccountToGroups.Remove("CStock");
            reloaded.Load(settings.GetSettingsAsString());
            Assert.Equal(new[] { "SFood" }, reloaded.InvAccountToGroups.Keys);
        }

        [Fact]
        public void MalformedPaymentEntryThrows()
        {
            var settings = new JdeIntegrationSettings();
            // A non-numeric number part, as in "Cash|x", makes Load throw BrarovoException.
            Assert.Throws<BrarovoException>(() => settings.Load(Xml.Replace("Card|2", "Cash|x")));
        }

        [Fact]
        public void LoadTnsNamesReadsTheNamesOfTheFile()
        {
            var file = Path.GetTempFileName();
            // The file has a comment line, a multi-line entry and a second entry. Only the entry
            // names come back, upper-cased and in file order.
            File.WriteAllText(file, "# tnsnames.ora\njde.local =\n  (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = h)(PORT = 1521))\n" +
                                    "    (CONNECT_DATA = (SERVICE_NAME = jde)))\nWB =\n  (DESCRIPTION = (CONNECT_DATA = (SERVICE_NAME = wb)))\n");

            Assert.Equal(new[] { "JDE.LOCAL", "WB" }, OracleManager.LoadTNSNames(file));
            File.WriteAllText(file, "WB =\n  (DESCRIPTION = (CONNECT_DATA = (SERVICE_NAME = wb)))\n");
            // The second read sees only the rewritten content.
            Assert.Equal(new[] { "WB" }, OracleManager.LoadTNSNames(file));
            File.Delete(file);
            // A file that no longer exists yields an empty result, not an exception.
            Assert.Empty(OracleManager.LoadTNSNames(file));
        }

        [Fact]
        public void ExportToANetServiceNameConnectsThroughTheTnsFile()
        {
            Host.Reset();
            // One employee in department 101 gives the Optimize export a row to write.
            EntityManager.INSTANCE.Add(new User { Employee = true, FirstName = "Ann", LastName = "Smith", Revision = 5,
                MainRole = new Role { NameLocal = "Cook" }, PreferredDepartment = Host.Department("101") });
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "tnsnames.ora"), "# tnsnames.ora\nWB.LOCAL =\n  (DESCRIPTION =\n" +
                "    (ADDRESS = (PROTOCOL = TCP)(HOST = 127.0.0.1)(PORT = 54329))\n    (CONNECT_DATA = (SERVICE_NAME = wb)))\n");
            // TNS_ADMIN points at the temporary folder, so the export's TNS lookup reads this
            // file. The finally block restores it and deletes the folder so later tests are
            // unaffected.
            Environment.SetEnvironmentVariable("TNS_ADMIN", folder);
            try
            {
                Func<string, JdeIntegrationPlugin> plugin = name =>
                {
                    var created = new JdeIntegrationPlugin();
                    // Each plugin gets the standard settings with the direct WB address replaced
                    // by the given net service name.
                    created.LoadSettings(Host.SettingsXml("UserDepartments='101'").Replace("127.0.0.1:54329/wb", name));
                    return created;
                };
                // An unknown name produces a single error that names it.
                Assert.Contains("NO.LOCAL", Assert.Single(Host.RunManual(plugin("NO.LOCAL"), DateTime.Today, DateTime.Today, IntegrationTypes.Optimize)).Message);
                // The lower-case "wb.local" still finds the WB.LOCAL entry, and the employee row
                // is written.
                Assert.Empty(Host.RunManual(plugin("wb.local"), DateTime.Today, DateTime.Today, IntegrationTypes.Optimize));
                Assert.Equal(1, Host.Count("wb", "braratro_employee_import_stg1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TNS_ADMIN", null);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Plays the property grid: shows the editor's drop-down and lets the user edit it.</summary>
        private class GridDropDown : IServiceProvider, IWindowsFormsEditorService, ITypeDescriptorContext
        {
            /// <summary>
            /// Receives the drop-down control while it is shown, standing in for the user's input.
            /// </summary>
            private readonly Action<Control> edit;

            public GridDropDown(object instance, Action<Control> edit)
            {
                Instance = instance;
                this.edit = edit;
            }

            public object Instance { get; }
            public IContainer Container => null;
            public PropertyDescriptor PropertyDescriptor => null;
            /// <summary>
            /// The editor asks for IWindowsFormsEditorService to show its drop-down, so only that
            /// service is answered; any other request gets null.
            /// </summary>
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) => DialogResult.OK;

            /// <summary>
            /// The control is put on a shown form before edit runs. It is removed again before the
            /// form is disposed, because disposing a form also disposes its child controls.
            /// </summary>
            public void DropDownControl(Control control)
            {
                using (var form = new Form())
                {
                    form.Controls.Add(control);
                    form.Show();
                    edit(control);
                    form.Controls.Remove(control);
                }
            }
        }

        [Fact]
        public void PaymentTypesEditorGivesTheGridTheEditedList()
        {
            var settings = new JdeIntegrationSettings();
            settings.Load(Xml);
            // Row 0 holds Cash and row 1 holds Card, which becomes Visa. Row 2 is the empty new
            // row: each cell is typed through the editing control and marked dirty. Moving the
            // current cell back to row 0 then commits the new row.
            var grid = new GridDropDown(settings, control =>
            {
                // As the user does: types into the empty last row's cells, then clicks another row.
                var view = (DataGridView)control.Controls[0];
                view.Rows[1].Cells[0].Value = "Visa";
                foreach (var (cell, text) in new[] { (0, "Voucher"), (1, "3") })
                {
                    view.CurrentCell = view.Rows[2].Cells[cell];
                    view.BeginEdit(true);
                    view.EditingControl.Text = text;
                    view.NotifyCurrentCellDirty(true);
                }
                view.CurrentCell = view.Rows[0].Cells[0];
            });

            var value = new TenderTypesEditor().EditValue(grid, grid, settings.TenderTypes);

            // The editor returns the same list it was given, edited in place.
            Assert.Same(settings.TenderTypes, value);
            Assert.Equal("1:Cash; 2:Visa; 3:Voucher", new TenderTypeConverter().ConvertToString(value));
        }
    }
}
