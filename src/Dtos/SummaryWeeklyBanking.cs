/*
 * Holds one department's banking figures for a date: an amount per tender type, the gross sum and
 * the sum not closed. Unlike its siblings, it builds no account records.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Integration.JDE.Dtos
{
    public class SummaryWeeklyBanking : SummaryDateDepartmentData
    {
        public SummaryWeeklyBanking(string departmentCode, DateTime date, Dictionary<int, decimal> tenderTypeAmountMap, decimal grossSum, decimal notClosedSum)
            : base(departmentCode, date)
        {
            GrossSum = grossSum;
            // The caller's dictionary is kept by reference, so later changes to it are seen here.
            TenderTypeAmountMap = tenderTypeAmountMap;
            NotClosedSum = notClosedSum;
        }

        public decimal NotClosedSum { get; private set; }

        public decimal GrossSum { get; private set; }

        public Dictionary<int, decimal> TenderTypeAmountMap { get; private set; }
    }
}
