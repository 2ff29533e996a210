using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class ForecastAndStockTests
    {
        [Fact]
        public void GetPeriodFallsBackToTheCacheWhenTheServerCannotBeReached()
        {
            // 17 November 2026 is a Tuesday: its week starts on the 16th and its Thursday, the
            // 19th, is day 323, so (323 - 1) / 7 + 1 gives week 47; the previous week, 46, starts
            // on the 9th.
            var live = new ForecastConnector(Host.ForecastUrl, "forecast", "forecast").GetPeriod(new DateTime(2026, 11, 17));
            Assert.Equal("2026W47|P11|2026-11-16|2026W46|2026-11-09", Describe(live));

            // Nothing is expected to answer on port 9, so the same date must match the live
            // answer, and a date never asked for gives null.
            var down = new ForecastConnector("http://127.0.0.1:9", "forecast", "forecast");
            Assert.Equal(Describe(live), Describe(down.GetPeriod(new DateTime(2026, 11, 17))));
            Assert.Null(down.GetPeriod(new DateTime(2026, 11, 25)));
        }

        private static string Describe(JDEPeriods periods)
        {
            return $"{periods.Current.FullCode}|{periods.Current.Code}|{periods.Current.WeekStart:yyyy-MM-dd}|" +
                   $"{periods.Previous.FullCode}|{periods.Previous.WeekStart:yyyy-MM-dd}";
        }

        [Fact]
        public void ScheduledRunsWriteStockLinesForTheWeeksLastDayThenOnlyTheirDifference()
        {
            Host.Reset();
            // Monday of last week: on a Wednesday (DayOfWeek 3) this goes back 7 + (3 + 6) % 7 = 9
            // days; sunday is the day before, closing the week before it.
            var monday = DateTime.Today.AddDays(-7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);
            var sunday = monday.AddDays(-1);
            var department = Host.Department("101");
            var stores = new List<Store> { Host.Store(department), Host.Store(department) };
            var cheese = new Product { Groups = { "Food", "Dairy" } };
            var cola = new Product { Groups = { "Drinks" } };
            EntityManager.INSTANCE.Add(
                new StockBalance { Store = stores[0], Product = cheese, Date = sunday.AddDays(-6), Amount = 100 },
                new StockBalance { Store = stores[1], Product = cheese, Date = sunday, Amount = 20 },
                new StockBalance { Store = stores[1], Product = cola, Date = sunday, Amount = 50 },
                new StockBalance { Store = stores[0], Product = cola, Date = monday, Amount = 4 },
                new StockBalance { Store = Host.Store(Host.Department("102")), Product = cola, Date = sunday, Amount = 9 });
            Func<DateTime, JdeIntegrationPlugin> plugin = next =>
            {
                var created = new JdeIntegrationPlugin();
                // Replace turns the empty ph element into one holding a ji element that maps
                // account 140100.100 to Food and 594000.100 to Drinks.
                created.LoadSettings(Host.SettingsXml($"JDEDepartments='101;102' NextJdeDate='{next:MM/dd/yyyy}'")
                    .Replace(" /></settings>", "><ji S140100.100='Food' X594000.100='Drinks' /></ph></settings>"));
                return created;
            };
            Func<string[]> lines = () => Host.Rows("jde", "SELECT vnedtn LIKE '%-1', vnedln, vnmcu, vnobj, vnsub, vnaa FROM f0911z1 " +
                                                          $"WHERE vndct = 'JI' AND vnedbt = '{JdeRecordCreator.CreateVneDbt(sunday)}' ORDER BY 1, 2")
                .Select(r => string.Join("|", r)).ToArray();

            Host.RunOnce(plugin(monday));
            // 120.00 is department 101's cheese, 100 + 20; 170 is 120 plus its cola balance of 50;
            // the Monday balance of 4 is counted nowhere, and department 102 appears only as
            // -9.00.
            var mondayLines = new[] { "False|100000|75000101|140100|100|120.00", "False|100001|75000101|594000|100|-170.00", "False|100002|75000102|594000|100|-9.00" };
            Assert.Equal(mondayLines, lines());

            // A late balance of -30 dated inside the week makes the next day's run add lines whose
            // vnedtn ends in -1, holding only the change: -30 and +30.
            EntityManager.INSTANCE.Add(new StockBalance { Store = stores[0], Product = cheese, Date = sunday.AddDays(-1), Amount = -30 });
            Host.RunOnce(plugin(monday.AddDays(1)));
            Assert.Equal(mondayLines.Concat(new[] { "True|100000|75000101|140100|100|-30.00", "True|100001|75000101|594000|100|30.00" }), lines());
        }
    }
}
