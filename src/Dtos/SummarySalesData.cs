/*
 * Builds the five sales lines of one department and date from precomputed sums. Records exposes
 * them in a fixed order: gross, tax, net, discount-and-refund, then recognition.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Integration.JDE.Dtos
{
    public class SummarySalesData : SummaryDateDepartmentData
    {
        private readonly SortedList<int, SalesRecord> sortedMap;

        public SummarySalesData(string departmentCode, DateTime date, decimal taxSum, decimal discoundsAndRefunds,
            decimal netSum, decimal recognitionSum) 
            : base(departmentCode, date)
        {
            // Tax and net are credits, so their Values are negated; discount-and-refund and
            // recognition are debits and keep their sign.
            TAX = new SalesRecord(Format("210160.140", departmentCode), taxSum, false);
            Net = new SalesRecord(Format("411500.200", departmentCode), netSum, false);
            DiscountAndRefund = new SalesRecord(Format("431000.100", departmentCode), discoundsAndRefunds);
            Recognition = new SalesRecord(Format("594000.260", departmentCode), recognitionSum);

            // Gross balances the other lines. With tax 20, net 100 and discounts 5, the Values are
            // -20, -100 and 5, so gross is |-115| = 115, posted as a debit.
            var grossSum = Math.Abs(Net.Value + DiscountAndRefund.Value + TAX.Value);
            Gross = new SalesRecord(Format("101100.1001", departmentCode), grossSum);

            sortedMap = new SortedList<int, SalesRecord>
            {
                {1, Gross},
                {2, TAX},
                {3, Net},
                {4, DiscountAndRefund},
                {5, Recognition}
            };
        }

        public IList<SalesRecord> Records => sortedMap.Values;

        public SalesRecord Gross { get; private set; }

        public SalesRecord TAX { get; private set; }

        public SalesRecord Net { get; private set; }

        public SalesRecord DiscountAndRefund { get; private set; }

        public SalesRecord Recognition { get; private set; }
    }
}
