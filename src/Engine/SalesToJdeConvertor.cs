/*
 * Turns order item lines into JDE sales records. GetSummaryData groups items by department and
 * document date, and CalculateSummarySalesData derives discount, tax, and net totals from
 * SALE_ITEM lines only. ToJdeRecords orders the summaries by date and, for each date, continues
 * numbering from the highest VNEDLN among lastRecords whose VNEDBT matches that date. Each record
 * goes through the inherited AddRecord, and GetLineNum stops the run with an exception once
 * numbering reaches maxLineNum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE.Dtos;

namespace Brarovo.Integration.JDE.Engine
{
    public class SalesToJdeConvertor : BaseJdeConvertor
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(SalesToJdeConvertor));
        /// <summary>
        /// Exclusive upper bound on line numbers; reaching it throws.
        /// </summary>
        private readonly int maxLineNum;

        public SalesToJdeConvertor(JdeRecordCreator jdeRecordCreator, int maxLineNum) : base(jdeRecordCreator)
        {
            this.maxLineNum = maxLineNum;
        }

        public List<JdeRecord> Convert(IEnumerable<ExternalOrderDocumentPreviewItem> orders, List<JdeRecord> lastRecords, int amendmentValue)
        {
            var salesData = GetSummaryData(orders);
            logWrapper.Log.InfoFormat("Sales data count = {0}", salesData.Count);

            var jdeRecords = ToJdeRecords(salesData, lastRecords, amendmentValue);
            logWrapper.Log.InfoFormat("JDE records count = {0}", jdeRecords.Count);

            return jdeRecords;
        }

        private List<JdeRecord> ToJdeRecords(IEnumerable<SummarySalesData> salesData, List<JdeRecord> lastRecords, int amendmentValue)
        {
            var result = new List<JdeRecord>();
            
            foreach (var g in salesData.OrderBy(s => s.Date).GroupBy(s => s.Date))
            {
                var lineNum = lastRecords.Any(r => r.VNEDBT == JdeRecordCreator.CreateVneDbt(g.Key))
                    ? lastRecords.Where(r => r.VNEDBT == JdeRecordCreator.CreateVneDbt(g.Key)).Max(r => r.VNEDLN)
                    : 0;

                foreach (var d in g)
                {
                    foreach (var salesRecord in d.Records)
                    {
                        // The number AddRecord returns becomes the base for the next record, so
                        // numbering runs on across all departments of the same date.
                        lineNum = AddRecord(GetLineNum(lineNum), g.Key, salesRecord.Account, salesRecord.Type, salesRecord.Value, lastRecords, amendmentValue, ref result, true);
                    }

                    logWrapper.Log.InfoFormat("{2} JDE records was created by date {0} and department {1}", g.Key, d.DepartmentCode, d.Records.Count);
                }
            }

            return result;
        }

        private int GetLineNum(int num)
        {
            num++;
            
            // With maxLineNum 100, an input of 98 returns 99, while an input of 99 becomes 100 and
            // throws.
            if (num < maxLineNum)
            {
                return num;
            }

            throw new BrarovoException($"Line num more than max value - {maxLineNum}");
        }

        private List<SummarySalesData> GetSummaryData(IEnumerable<ExternalOrderDocumentPreviewItem> orders)
        {
            return orders
                .GroupBy(r => new 
                {
                    r.DepartmentId,
                    r.DocDate
                }, (key, groups) => CalculateSummarySalesData(key.DepartmentId, key.DocDate, groups))
                .ToList();
        }

        private static SummarySalesData CalculateSummarySalesData(string departmentId, DateTime date, IEnumerable<ExternalOrderDocumentPreviewItem> groups)
        {
            // Materialised once because the group is summed three times below.
            var items = groups.ToList();

            // Null discounts count as zero, and lines of other types are ignored.
            var discounts = items
                .Where(i => i.Type == ExternalOrderItemType.SALE_ITEM)
                .Sum(ii => ii.DishDiscount ?? 0);

            // Gross adds the discount back, e.g. 90 after discount plus 10 discount gives 100.
            var itemGrossMoney = items
                .Where(i => i.Type == ExternalOrderItemType.SALE_ITEM)
                .Sum(ii => ii.DishSumAfterDiscount ?? 0) + discounts;

            var ndsSum = items
                .Where(i => i.Type == ExternalOrderItemType.SALE_ITEM)
                .Sum(ii => ii.NdsSum ?? 0);

            // With gross 100 and ndsSum 20, net is 80.
            var itemNetMoney = itemGrossMoney - ndsSum;

            // Markup is always zero for sales summaries.
            var markup = 0M;

            return new SummarySalesData(departmentId, date, ndsSum, discounts, itemNetMoney, markup);
        }
    }
}
