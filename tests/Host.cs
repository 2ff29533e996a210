/*
 * Takes the host's place for the tests. It logs through log4net to an in-memory appender at Info
 * level, builds the plug-in's settings XML and fills the back office through
 * EntityManager.INSTANCE. It starts exports manually or through the timer, and reads and clears
 * the jde and wb PostgreSQL databases directly through Npgsql. All of this state is shared, so the
 * assembly attribute runs tests one at a time and tests begin with Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Export;
using log4net.Appender;
using log4net.Config;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Integration.JDE.Tests
{
    /// <summary>Plays the host's part for the tests: back office data, plug-in settings, the databases.</summary>
    internal static class Host
    {
        public const string ForecastUrl = "http://127.0.0.1:58480";
        private const string DataSource = "127.0.0.1:54329/";

        /// <summary>Everything the plug-in and the stand-ins log.</summary>
        public static readonly MemoryAppender Log = new MemoryAppender();

        static Host()
        {
            BasicConfigurator.Configure(Log);
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Info;
        }

        /// <summary>
        /// The attributes land inside the ph element, and the string always ends in "
        /// /&gt;&lt;/settings&gt;", which ForecastAndStockTests replaces to add a child element.
        /// </summary>
        public static string SettingsXml(string attributes = "")
        {
            return "<settings><ph JDEOracleDataSource='" + DataSource + "jde' JDEOracleUserId='brarovo' JDEOraclePass='brarovo' " +
                   "WBOracleDataSource='" + DataSource + "wb' WBOracleUserId='brarovo' WBOraclePass='brarovo' " +
                   "ForecastServer='" + ForecastUrl + "' ForecastServerLogin='forecast' ForecastServerPass='forecast' " +
                   attributes + " /></settings>";
        }

        public static JdeIntegrationPlugin CreatePlugin(string attributes)
        {
            var plugin = new JdeIntegrationPlugin();
            plugin.LoadSettings(SettingsXml(attributes));
            return plugin;
        }

        /// <summary>Runs the checked exports as the control panel does; gives the errors the plug-in raised.</summary>
        public static List<Exception> RunManual(JdeIntegrationPlugin plugin, DateTime from, DateTime to, IntegrationTypes type,
            bool ignoreNotClosedSessions = true, IntegrationTypes? also = null)
        {
            var dto = new ManualSettingsDto { IsManual = true, DateFrom = from, DateTo = to, IgnoreNotClosedSessions = ignoreNotClosedSessions };
            // Marks only type and also as chosen: with also left null no flag matches it, so
            // RunManual(p, d, d, IntegrationTypes.Optimize) chooses Optimize alone.
            foreach (IntegrationTypes t in Enum.GetValues(typeof(IntegrationTypes)))
                dto.IntegrationTypesMap[t] = t == type || t == also;
            plugin.InitUiSettings(dto);
            var errors = new List<Exception>();
            // Each call adds one more handler; the list holds what OnError raised by the time
            // ForcedRunProcess returns.
            plugin.OnError += (sender, e) => errors.Add(e.GetException());
            plugin.ForcedRunProcess();
            return errors;
        }

        /// <summary>Lets the host's timer run the scheduled export once.</summary>
        public static void RunOnce(JdeIntegrationPlugin plugin)
        {
            using (var stopped = new System.Threading.ManualResetEventSlim())
            {
                // Stops the plug-in as soon as its first run ends, so the timer gives one run; if
                // none ends within three minutes the assertion fails.
                plugin.ProcessStopped += (sender, e) =>
                {
                    plugin.Stop();
                    stopped.Set();
                };
                plugin.Start(1, TimeSpan.FromMilliseconds(50));
                Assert.True(stopped.Wait(TimeSpan.FromMinutes(3)));
            }
        }

        /// <summary>Empties the back office and the tables of the two databases.</summary>
        public static void Reset()
        {
            Log.Clear();
            EntityManager.INSTANCE.Clear();
            Execute("jde", "DELETE FROM f0911z1");
            Execute("wb", "DELETE FROM weekly_bank_tenders_stg1; DELETE FROM weekly_bank_cash_mgt_stg1; " +
                          "DELETE FROM weekly_bnk_sls_tndr_diff_stg1; DELETE FROM braratro_employee_import_stg1; " +
                          "DELETE FROM weekly_banking_interface_pkg.stg_import_calls");
        }

        /// <summary>
        /// Opens a new connection for each call and copies each row's values into an array,
        /// database nulls as DBNull.Value.
        /// </summary>
        public static List<object[]> Rows(string database, string sql)
        {
            using (var connection = Open(database))
            using (var reader = new NpgsqlCommand(sql, connection).ExecuteReader())
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return rows;
            }
        }

        public static int Count(string database, string table)
        {
            // Npgsql returns count(*) as a 64-bit value, hence the conversion.
            return Convert.ToInt32(Rows(database, "SELECT count(*) FROM " + table).Single()[0]);
        }

        private static void Execute(string database, string sql)
        {
            using (var connection = Open(database))
                new NpgsqlCommand(sql, connection).ExecuteNonQuery();
        }

        private static NpgsqlConnection Open(string database)
        {
            var connection = new NpgsqlConnection("Host=127.0.0.1;Port=54329;Username=brarovo;Password=brarovo;Database=" + database);
            connection.Open();
            return connection;
        }

        public static DepartmentEntity Department(string code)
        {
            // The name "Department " plus the code is what the employee export test expects in its
            // department column.
            var department = new DepartmentEntity { DepartmentId = code, NameLocal = "Department " + code };
            EntityManager.INSTANCE.Add(department);
            return department;
        }

        public static Store Store(DepartmentEntity department, string code = "S")
        {
            // Stores are named after their department only, so two stores of one department share
            // name and code unless a code is given.
            var store = new Store { Name = "Store " + department.DepartmentId, Code = code, DepartmentEntity = department };
            EntityManager.INSTANCE.Add(store);
            return store;
        }

        /// <summary>Adds an order of one dish paid by the given payment types, each paying the given part.</summary>
        public static void Order(Store store, DateTime date, int number, decimal sum, decimal discount = 0, decimal nds = 0,
            params (string type, decimal sum)[] payments)
        {
            // One sale line carrying the sum, discount and NdsSum, then one payment line per
            // payment, all keyed by store, department, date and order number; with no payments
            // only the sale line is added.
            EntityManager.INSTANCE.Add(new ExternalOrderDocumentPreviewItem
            {
                StoreId = store.Id, DepartmentId = store.DepartmentEntity.DepartmentId, DocDate = date, OrderNumber = number,
                Type = ExternalOrderItemType.SALE_ITEM, DishSumAfterDiscount = sum, DishDiscount = discount, NdsSum = nds
            });
            foreach (var payment in payments)
                EntityManager.INSTANCE.Add(new ExternalOrderDocumentPreviewItem
                {
                    StoreId = store.Id, DepartmentId = store.DepartmentEntity.DepartmentId, DocDate = date, OrderNumber = number,
                    Type = ExternalOrderItemType.PAYMENT_ITEM, PaymentTypeName = payment.type, PaymentSum = payment.sum
                });
        }
    }
}
