/*
 * Tests the weekly banking export from orders into the staging tables of the "wb" database. The
 * constructor sets up departments 101 and 102 with Cash as type 1 and Card as type 2, plus closed
 * cash sessions for Monday and Tuesday. Run covers both days, and Table reads a table back with
 * dates shown as MM-dd. The last test calls SalesToWbConvertor directly to show how orders whose
 * payments differ from their dishes are split out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Integration.JDE.Engine;
using Brarovo.Integration.JDE.Settings;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class WeeklyBankingTests
    {
        private static readonly DateTime Monday = new DateTime(2026, 11, 9);
        private readonly JdeIntegrationPlugin plugin;
        private readonly Store store;

        public WeeklyBankingTests()
        {
            Host.Reset();
            store = Host.Store(Host.Department("101"));
            Host.Store(Host.Department("102"));
            plugin = Host.CreatePlugin("WBDepartments='101' WBPaymentTypes='Cash|1;Card|2' UserDepartments='101'");
            // Session 2 opens at Monday + 32 h, which is Tuesday 08:00, and closes at 23:00 that
            // day.
            EntityManager.INSTANCE.Add(
                new CashSession { Number = 1, OperDay = Monday, OpenDate = Monday.AddHours(8), CloseDate = Monday.AddHours(23) },
                new CashSession { Number = 2, OperDay = Monday.AddDays(1), OpenDate = Monday.AddHours(32), CloseDate = Monday.AddHours(47) });
        }

        private static string[] Table(string table, string columns = "business_date, store_id, tender_type, amount")
        {
            return Host.Rows("wb", $"SELECT {columns} FROM {table} ORDER BY 1, 2, 3")
                .Select(r => string.Join("|", r.Select(v => v is DateTime d ? d.ToString("MM-dd") : v.ToString()))).ToArray();
        }

        private List<Exception> Run(bool ignoreNotClosedSessions = false)
        {
            return Host.RunManual(plugin, Monday, Monday.AddDays(1), IntegrationTypes.WeeklyBanking, ignoreNotClosedSessions);
        }

        [Fact]
        public void ExportsTendersCashAndDifferencesThenCallsTheImportAndUpdatesOnRerun()
        {
            Host.Order(store, Monday, 1, 90, payments: new[] { ("Cash", 50m), ("Card", 40m) });
            Host.Order(store, Monday, 2, 30, payments: ("Cash", 30m));
            Host.Order(store, Monday.AddDays(1), 3, 60, payments: ("Card", 60m));
            Host.Order(Host.Store(Host.Department("103")), Monday, 4, 10, payments: ("Cash", 10m));

            Assert.Empty(Run());
            // Monday cash is 50 + 30 = 80 as type 1 and card is 40 as type 2, and Tuesday card is
            // 60. The department 103 order is not exported.
            Assert.Equal(new[] { "11-09|101|1|80.00", "11-09|101|2|40.00", "11-10|101|2|60.00" }, Table("weekly_bank_tenders_stg1"));
            Assert.Equal(new[] { "11-09|101|1|0.00", "11-09|101|2|0.00", "11-10|101|2|0.00" }, Table("weekly_bank_cash_mgt_stg1"));
            // Tender total 80 + 40 = 120 matches gross sales, so the not-closed amount is 0.
            Assert.Equal(new[] { "11-09|101|120.00|120.00|0.00", "11-10|101|60.00|60.00|0.00" },
                Table("weekly_bnk_sls_tndr_diff_stg1", "business_date, store_id, tender_total, gross_sales, guest_check_not_closed"));

            Host.Order(store, Monday.AddDays(1), 5, 15, payments: ("Card", 15m));
            Assert.Empty(Run());
            // The rerun replaces Tuesday's card row with 60 + 15 = 75 rather than adding a second
            // row.
            Assert.Equal(new[] { "11-09|101|1|80.00", "11-09|101|2|40.00", "11-10|101|2|75.00" }, Table("weekly_bank_tenders_stg1"));
            // Each run logs one import call whose values match the row counts of the three tables:
            // 3 tenders, 3 cash rows and 2 diffs.
            Assert.Equal(new[] { "3|3|2", "3|3|2" }, Table("weekly_banking_interface_pkg.stg_import_calls", "tenders, cash, diffs"));
        }

        [Fact]
        public void OpenSessionStopsTheExportAndIsReported()
        {
            Host.Order(store, Monday, 1, 90, payments: ("Cash", 90m));
            // Session 7 has no CloseDate.
            EntityManager.INSTANCE.Add(new CashSession { Number = 7, OperDay = Monday, OpenDate = Monday.AddHours(9) },
                new User { Employee = true, FirstName = "Ann", LastName = "Smith", Revision = 1, MainRole = new Role { NameLocal = "Cook" },
                    PreferredDepartment = store.DepartmentEntity });

            // Both exports run together. The open session stops weekly banking only: no tenders
            // are written and no import is called, yet the Optimize export still writes its
            // employee row.
            var error = Assert.Single(Host.RunManual(plugin, Monday, Monday.AddDays(1), IntegrationTypes.WeeklyBanking, false, IntegrationTypes.Optimize));
            Assert.StartsWith("There are not closed sessions: ", error.Message);
            Assert.Contains("/7/", error.Message);
            Assert.Empty(Table("weekly_bank_tenders_stg1"));
            Assert.Empty(Table("weekly_banking_interface_pkg.stg_import_calls", "tenders, cash, diffs"));
            Assert.Contains(Host.Log.GetEvents(), e => e.LoggerName.EndsWith("IntegrationNotificationHelper") && e.RenderedMessage.Contains("/7/"));
            Assert.Equal(1, Host.Count("wb", "braratro_employee_import_stg1"));

            // With ignoreNotClosedSessions the same data exports, giving one cash row of 90.
            Assert.Empty(Run(ignoreNotClosedSessions: true));
            Assert.Single(Table("weekly_bank_tenders_stg1"));
        }

        [Fact]
        public void UnknownPaymentTypeIsReportedAsAWarningWhileKnownTypesAreWritten()
        {
            Host.Order(store, Monday, 1, 90, payments: new[] { ("Cash", 60m), ("Voucher", 30m) });

            var error = Assert.Single(Run());
            // Voucher is not in WBPaymentTypes, so its 30 becomes a warning while the cash 60 is
            // still written.
            Assert.Contains("Can't find \"Voucher\" type, amount = 30", error.Message);
            Assert.Equal(new[] { "11-09|101|1|60.00" }, Table("weekly_bank_tenders_stg1"));
            Assert.Contains(Host.Log.GetEvents(), e => e.LoggerName.EndsWith("IntegrationNotificationHelper") && e.RenderedMessage.Contains("Voucher"));
        }

        [Fact]
        public void OrdersWhosePaymentsDifferFromTheirDishesCountAsNotClosed()
        {
            var items = new List<ExternalOrderDocumentPreviewItem>();
            void Add(int order, ExternalOrderItemType type, decimal sum, string payment = "Cash") => items.Add(new ExternalOrderDocumentPreviewItem
            {
                DepartmentId = "101", DocDate = Monday, OrderNumber = order, Type = type, PaymentTypeName = payment,
                DishSumAfterDiscount = type == ExternalOrderItemType.SALE_ITEM ? sum : (decimal?)null,
                PaymentSum = type == ExternalOrderItemType.PAYMENT_ITEM ? sum : (decimal?)null
            });
            Add(1, ExternalOrderItemType.SALE_ITEM, 100);
            Add(1, ExternalOrderItemType.PAYMENT_ITEM, 100);
            Add(2, ExternalOrderItemType.SALE_ITEM, 50);
            Add(2, ExternalOrderItemType.PAYMENT_ITEM, 30, "Card");
            Add(3, ExternalOrderItemType.PAYMENT_ITEM, 20);
            Add(4, ExternalOrderItemType.PAYMENT_ITEM, -15, "Card");

            var convertor = new SalesToWbConvertor(new List<TenderTypeInfo> { new TenderTypeInfo(1, "Cash"), new TenderTypeInfo(2, "Card") });
            convertor.Convert(items);

            var diff = Assert.Single(convertor.TenderDiffRecords);
            // Gross sales 100 and tender total 100 come from order 1 alone. Order 2's dishes, 50,
            // paid with only 30, go to GuestCheckNotClosed instead.
            Assert.Equal("100|50|100", $"{diff.GrossSales}|{diff.GuestCheckNotClosed}|{diff.TenderTotal}");
            // This passes while the amounts are non-zero, so TenderDiffRecord equality compares
            // only store and date.
            Assert.Equal(new TenderDiffRecord { StoreId = 101, BusinessDate = Monday }, diff);
            // Cash 120 is orders 1 and 3 (100 + 20). Card 30 is order 2's payment, with order 4's
            // -15 not in the total.
            Assert.Equal(new[] { "1:120", "2:30" }, convertor.TenderRecords.Select(r => $"{r.TenderType}:{r.Amount}"));
            Assert.Empty(convertor.WarningsList);
        }
    }
}
