using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Integration.JDE.Engine;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class ForecastAndStockTests
    {
        [Fact]
        public void GetPeriodFallsBackToTheCacheWhenTheServerCannotBeReached()
        {
            var live = new ForecastConnector(Host.ForecastUrl, "forecast", "forecast").GetPeriod(new DateTime(2026, 11, 17));
            Assert.Equal("2026W47|P11|2026-11-16|2026W46|2026-11-09", Describe(live));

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
        public void StockBalancesConvertToLedgerLinesPerDepartment()
        {
            Host.Reset();
            var department = Host.Department("101");
            var stores = new List<Store> { Host.Store(department), Host.Store(department) };
            var cheese = new Product { Groups = { "Food", "Dairy" } };
            var cola = new Product { Groups = { "Drinks" } };
            var soap = new Product { Groups = { "Supplies" } };
            EntityManager.INSTANCE.Add(
                new StockBalance { Store = stores[0], Product = cheese, Date = new DateTime(2026, 11, 1), Amount = 100 },
                new StockBalance { Store = stores[1], Product = cheese, Date = new DateTime(2026, 11, 2), Amount = 20 },
                new StockBalance { Store = stores[0], Product = cheese, Date = new DateTime(2026, 11, 10), Amount = -30 },
                new StockBalance { Store = stores[1], Product = cola, Date = new DateTime(2026, 11, 3), Amount = 50 },
                new StockBalance { Store = stores[0], Product = soap, Date = new DateTime(2026, 11, 3), Amount = 7 },
                new StockBalance { Store = Host.Store(Host.Department("102")), Product = cola, Date = new DateTime(2026, 11, 3), Amount = 9 });

            var balances = new DataLoader(new JdeIntegrationPlugin()).GetProductBalancies(new DateTime(2026, 11, 9), stores);
            var creator = new JdeRecordCreator();
            creator.SetPeriod("2026W46", "P11");
            var typeGroups = new Dictionary<string, List<string>>
            {
                { "S140100.100", new List<string> { "Food" } },
                { "X594000.100", new List<string> { "Drinks" } }
            };
            var records = new InventoryToJdeConvertor(creator, 100000).Convert(new DateTime(2026, 11, 9), balances, typeGroups, new List<JdeRecord>(), 0);

            Assert.Equal(new[]
            {
                "100000|75000101|140100|100|120|Stock on hand live P11|JI",
                "100001|75000101|594000|100|-170|Stock on hand live P11|JI"
            }, records.Select(r => $"{r.VNEDLN}|{r.VNMCU}|{r.VNOBJ}|{r.VNSUB}|{r.VNAA}|{r.VNEXA}|{r.VNDCT}"));
        }
    }
}
