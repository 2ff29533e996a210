/*
 * Tests the JDE export, run by hand for one date, by reading back the journal lines it writes into
 * f0911z1 in the "jde" database. The constructor gives each test stores for departments 101 and
 * 102 and a plugin that lists only 101. Each test places orders, runs the export and compares the
 * table, flattened by Rows, with lines built by DayLines or written out in full.
 */
using System;
using System.Linq;
using Xunit;

namespace Brarovo.Integration.JDE.Tests
{
    public class JdeExportTests
    {
        /// <summary>
        /// The columns are selected in the order that DayLines and the literal expectations join
        /// with "|", so the two formats must change together.
        /// </summary>
        private const string Columns = "SELECT vnedtn, trim(vnedbt), vnedln, vnmcu, vnobj, vnsub, vnaa, vnexa, vnexr, vndct FROM f0911z1 ";

        private readonly JdeIntegrationPlugin plugin;
        private readonly Brarovo.Data.Store store;

        public JdeExportTests()
        {
            Host.Reset();
            store = Host.Store(Host.Department("101"));
            // Department 102 has a store but is not in JDEDepartments, so it is never part of the
            // export.
            Host.Store(Host.Department("102"));
            plugin = Host.CreatePlugin("JDEDepartments='101'");
        }

        private static string[] Rows(string where = "")
        {
            // Sorting by batch, date code and line number makes each comparison independent of the
            // order in which the export inserted rows.
            return Host.Rows("jde", Columns + where + " ORDER BY vnedtn, vnedbt, vnedln")
                .Select(r => string.Join("|", r)).ToArray();
        }

        private static string[] DayLines(string batch, string day, int line, string exa, string exr, decimal gross, decimal tax, decimal net, decimal discount)
        {
            return new[] { ("101100", "1001", gross), ("210160", "140", tax), ("411500", "200", net), ("431000", "100", discount), ("594000", "260", 0m) }
                .Select((a, i) => $"{batch}|{day}|{line + i}|75000101|{a.Item1}|{a.Item2}|{a.Item3:0.00}|{exa}|{exr}|JS")
                .ToArray();
        }

        [Fact]
        public void MondayRunExportsThePreviousWeekOfListedDepartments()
        {
            Host.Order(store, new DateTime(2026, 11, 9), 1, 90, discount: 10, nds: 15);
            Host.Order(store, new DateTime(2026, 11, 15), 2, 50, nds: 5);
            Host.Order(store, new DateTime(2026, 11, 16), 3, 70);
            Host.Order(Host.Store(Host.Department("103")), new DateTime(2026, 11, 10), 4, 30);

            Assert.Empty(Host.RunManual(plugin, new DateTime(2026, 11, 16), new DateTime(2026, 11, 16), IntegrationTypes.JDE));

            // Monday 16 Nov exports week 46, 9 to 15 Nov. The order on the 16th and the department
            // 103 order are left out. Net is -(gross + discount - tax): 90 with discount 10 and
            // nds 15 gives -(90 + 10 - 15) = -85, and 50 with nds 5 gives -45.
            var expected = DayLines("BRARATRO_Y2026W46", "1091126", 1, "SALES 2026W46 09NOV26", "Normal Entry", 90, -15, -85, 10)
                .Concat(DayLines("BRARATRO_Y2026W46", "1151126", 1, "SALES 2026W46 15NOV26", "Normal Entry", 50, -5, -45, 0));
            Assert.Equal(expected, Rows());
        }

        [Fact]
        public void TuesdayRerunWritesOnlyTheDifferencesUnderTheAmendedBatch()
        {
            Host.Order(store, new DateTime(2026, 11, 9), 1, 90, discount: 10, nds: 15);
            Host.Order(store, new DateTime(2026, 11, 10), 2, 40);
            Host.RunManual(plugin, new DateTime(2026, 11, 16), new DateTime(2026, 11, 16), IntegrationTypes.JDE);

            // The expected difference rows carry this order's own amounts, 20, -2 and -18. Zero
            // discount and zero-amount lines are not written, and the numbering continues at 6
            // after the day's first five lines.
            Host.Order(store, new DateTime(2026, 11, 9), 1, 20, nds: 2);
            Assert.Empty(Host.RunManual(plugin, new DateTime(2026, 11, 17), new DateTime(2026, 11, 17), IntegrationTypes.JDE));

            Assert.Equal(new[]
            {
                "BRARATRO_Y2026W46-1|1091126|6|75000101|101100|1001|20.00|SALES 2026W46 09NOV26|This is an amended record|JS",
                "BRARATRO_Y2026W46-1|1091126|7|75000101|210160|140|-2.00|SALES 2026W46 09NOV26|This is an amended record|JS",
                "BRARATRO_Y2026W46-1|1091126|8|75000101|411500|200|-18.00|SALES 2026W46 09NOV26|This is an amended record|JS"
            }, Rows("WHERE vnedtn LIKE '%-1'"));
            // 13 is 5 rows for 9 Nov, 5 for 10 Nov and the 3 amended rows.
            Assert.Equal(13, Rows().Length);
        }

        [Fact]
        public void FirstDaysOfMonthExportTheClosingMonthsPartOfTheCrossingWeek()
        {
            // 30 Nov is the Monday of week 49. A run on 1 Dec writes only 30 Nov, the November
            // part of that week, and not the 1 Dec order.
            Host.Order(store, new DateTime(2026, 11, 30), 1, 60);
            Host.Order(store, new DateTime(2026, 12, 1), 2, 80);

            Assert.Empty(Host.RunManual(plugin, new DateTime(2026, 12, 1), new DateTime(2026, 12, 1), IntegrationTypes.JDE));

            Assert.Equal(DayLines("BRARATRO_Y2026W49", "1301126", 1, "SALES 2026W49 30NOV26", "Normal Entry", 60, 0, -60, 0), Rows());
        }
    }
}
