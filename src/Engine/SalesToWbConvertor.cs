/*
 * Turns order preview items into weekly banking records. Convert first groups items by department
 * and document date into summaries of gross sales, amounts per tender and a not-closed sum.
 * ToWbRecords then emits, for each summary, one tender record and one zero-amount cash record per
 * tender type, plus one diff record. Tender names are mapped to numeric keys through the map built
 * in the constructor. Unknown names and gross/tender mismatches are logged and collected in
 * WarningsList. The three record lists are replaced on every Convert call, while WarningsList
 * keeps growing across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common;
using Brarovo.Data;
using Brarovo.Export;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE.Dtos;
using Brarovo.Integration.JDE.Settings;


namespace Brarovo.Integration.JDE.Engine
{
    public class SalesToWbConvertor
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(SalesToJdeConvertor));

        public SalesToWbConvertor(List<TenderTypeInfo> paymentTypes)
        {
            // Keys shared by more than one tender type are dropped, so payments under those names
            // later produce a "Can't find" warning. Two distinct keys with the same name make
            // ToDictionary throw.
            tenderTypes = paymentTypes.GroupBy(pt => pt.Key)
                .Where(gr => gr.Count() == 1)
                .ToDictionary(gr => gr.First().Name, gr => gr.Key);

            WarningsList = new List<string>();
        }

        public List<TenderRecord> TenderRecords { get; private set; }

        public List<TenderCashRecord> TenderCashRecords { get; private set; }

        public List<TenderDiffRecord> TenderDiffRecords { get; private set; }

        public List<string> WarningsList { get; private set; }

        #region PRIVATE METHODS

        public void Convert(IEnumerable<ExternalOrderDocumentPreviewItem> orders)
        {
            var summaryData = GetSummaryData(orders);

            logWrapper.Log.InfoFormat("Sales data count = {0}", summaryData.Count);
            ToWbRecords(summaryData);
        }

        private void ToWbRecords(IEnumerable<SummaryWeeklyBanking> summaryData)
        {
            TenderRecords = new List<TenderRecord>();
            TenderCashRecords = new List<TenderCashRecord>();
            TenderDiffRecords = new List<TenderDiffRecord>();

            // One timestamp is used for the whole batch, so every record from a Convert call
            // carries the same InsertDt.
            var insertDate = DateTime.Now;

            foreach (var item in summaryData.OrderBy(s=>s.Date))
            {
                int storeId;
                // The department code must parse as an int. Otherwise conversion aborts midway,
                // and records already added for earlier summaries stay in the lists.
                if (!int.TryParse(item.DepartmentCode, out storeId))
                {
                    throw new BrarovoException($"Incorrect department code {item.DepartmentCode}, it have to be number");
                }

                foreach (var tenderTypeAmount in item.TenderTypeAmountMap)
                {
                    TenderRecords.Add(new TenderRecord
                    {
                        Amount = tenderTypeAmount.Value,
                        BusinessDate = item.Date,
                        StoreId = storeId,
                        TenderType = tenderTypeAmount.Key,
                        InsertDt = insertDate
                    });

                    // Cash records are always written with amount 0, one per tender type present.
                    TenderCashRecords.Add(new TenderCashRecord
                    {
                        Amount = 0,
                        BusinessDate = item.Date,
                        StoreId = storeId,
                        TenderType = tenderTypeAmount.Key,
                        InsertDt = insertDate
                    });
                }

                // Example: tenders of 100 and 20 with a not-closed sum of 15 give a tenderTotal of
                // 105.
                var tenderTotal = item.TenderTypeAmountMap.Sum(kvp => kvp.Value) - item.NotClosedSum;

                TenderDiffRecords.Add(new TenderDiffRecord
                {
                    GrossSales = item.GrossSum,
                    GuestCheckNotClosed = item.NotClosedSum,
                    TenderTotal = tenderTotal,
                    BusinessDate = item.Date,
                    StoreId = storeId,
                    InsertDt = insertDate
                });

                // The comparison is exact, so any difference, however small, adds a warning.
                if (item.GrossSum != tenderTotal)
                {
                    AddWarningInfo($"{item.DepartmentCode} - {item.Date}, gross sum - {item.GrossSum} doesn't equal tenders total - {tenderTotal}");
                }
            }
        }

        private List<SummaryWeeklyBanking> GetSummaryData(IEnumerable<ExternalOrderDocumentPreviewItem> orders)
        {
            // The date is part of the key as-is, so items with different time parts on the same
            // day fall into separate summaries.
            var groups = orders.GroupBy(r => new {r.DepartmentId, r.DocDate},
                (key, groupItems) => CalculateSummaryWeeklyBanking(key.DepartmentId, key.DocDate, groupItems));

            return groups.ToList();
        }

        private SummaryWeeklyBanking CalculateSummaryWeeklyBanking(string departmentId, DateTime date,
            IEnumerable<ExternalOrderDocumentPreviewItem> groups)
        {
            var orders = groups.ToList();

            // This is the sale total after discounts, with a missing sum counted as 0. Payment
            // items never enter it.
            var grossSum = orders.Where(i => i.Type == ExternalOrderItemType.SALE_ITEM)
                .Sum(ii => ii.DishSumAfterDiscount ?? 0);
            var payments = GetPaymentsSum(orders);
            var tenderTypeAmountMap = new Dictionary<int, decimal>();

            // Only positive totals per tender name are mapped, so zero amounts create no tender
            // records.
            foreach (var pt in payments.Where(pt => pt.Value > 0))
            {
                if (tenderTypes.ContainsKey(pt.Key)) 
                    tenderTypeAmountMap[tenderTypes[pt.Key]] = pt.Value;
                else 
                    AddWarningInfo($"Can't find \"{pt.Key}\" type, amount = {pt.Value}");
            }

            var corrections = GetCorrections(orders);

            // Worked example: order 1 has dishes 100 and is paid 100, so it is full. Order 2 has
            // dishes 40 but is paid only 25. Gross becomes 140 − 40 = 100 and the not-closed sum
            // is 25. Tenders total 125 − 25 = 100, which matches gross, so no warning is added.
            return new SummaryWeeklyBanking(departmentId, date, tenderTypeAmountMap, grossSum - corrections.Item2, corrections.Item1);
        }

        private static Dictionary<string, decimal> GetPaymentsSum(List<ExternalOrderDocumentPreviewItem> items)
        {
            return items.Where(i => i.Type == ExternalOrderItemType.PAYMENT_ITEM)

                .GroupBy(r => new {r.PaymentTypeName, r.OrderNumber}, (groupKey, groupList) =>
                {
                    // Each order and payment type is summed separately and a negative net is
                    // clamped to 0. For example, 50 and −60 in one order count as 0, so a refund
                    // never reduces another order's amount.
                    var sum = groupList.Sum(r => r.PaymentSum ?? 0);

                    return new
                    {
                        PaymentTypeName = groupKey.PaymentTypeName,
                        Sum = sum > 0 ? sum : 0
                    };

                }).GroupBy(r => r.PaymentTypeName)
                .ToDictionary(g => g.Key, g=> g.Sum(t=>t.Sum));
        }

        private Tuple<decimal, decimal> GetCorrections(List<ExternalOrderDocumentPreviewItem> items)
        {
            // An order is full when its payment total equals its dish total. Item1 is the sum of
            // the non-negative payment totals of non-full orders. Item2 is the dish total of
            // non-full orders.
            var paymentSums = items
                .Where(i => i.Type == ExternalOrderItemType.PAYMENT_ITEM)
                .GroupBy(i => i.OrderNumber)
                .ToDictionary(gr => gr.Key, gr => gr.Sum(r => r.PaymentSum ?? 0));

            var dishSums = items
                .Where(i => i.Type == ExternalOrderItemType.SALE_ITEM)
                .GroupBy(i => i.OrderNumber)
                .ToDictionary(gr => gr.Key, gr => gr.Sum(r => r.DishSumAfterDiscount ?? 0));

            var fullOrders = new List<int>();
            foreach (var paymentSumKvp in paymentSums)
            {
                // Orders with payments but no sale items are never full. Orders with dishes but no
                // payments are never checked here, so they stay in dishSums.
                if (dishSums.ContainsKey(paymentSumKvp.Key) && paymentSums[paymentSumKvp.Key] == dishSums[paymentSumKvp.Key])
                     fullOrders.Add(paymentSumKvp.Key);
            }

            // Negative payment totals are left out of the not-closed sum, unlike dish totals,
            // which keep any sign.
            paymentSums.Remove(kvp => fullOrders.Contains(kvp.Key) || kvp.Value < 0);
            dishSums.Remove(kvp => fullOrders.Contains(kvp.Key));

            return new Tuple<decimal, decimal>(paymentSums.Sum(kvp => kvp.Value), dishSums.Sum(kvp => kvp.Value));
        }

        /// <summary>
        /// Each warning is both logged and kept in WarningsList for the caller.
        /// </summary>
        private void AddWarningInfo(string msg)
        {
            logWrapper.Log.WarnFormat(msg);
            WarningsList.Add(msg);
        }

        #endregion

        /// <summary>
        /// Maps a tender name to its key, holding only keys that occurred exactly once in the
        /// constructor input.
        /// </summary>
        private readonly Dictionary<string, int> tenderTypes;
    }
}
