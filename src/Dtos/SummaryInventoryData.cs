/*
 * Turns a map of prefixed keys to amounts into stock records for one department and date, with one
 * record per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Integration.JDE.Dtos
{
    public class SummaryInventoryData : SummaryDateDepartmentData
    {
        private const string SingleInventoryAccountPrefix = "S";

        public SummaryInventoryData(string departmentCode, DateTime date, Dictionary<string, decimal> values)
            : base(departmentCode
            , date)
        {
            Records = new List<InventoryRecord>();

            foreach (var pair in values)
            {
                // Every key needs at least one character because Substring(1) drops the first.
                // Take {"S1": 10, "X2": 30}: "S1" becomes a debit of 10 on account "1". "X2"
                // becomes a credit of the whole map's total, stored as -40.
                var isSingle = pair.Key.StartsWith(SingleInventoryAccountPrefix);
                var key = pair.Key.Substring(1);

                var value = isSingle ? pair.Value : values.Sum(v => v.Value);

                Records.Add(new InventoryRecord(Format(key, departmentCode), value, isSingle));
            }
        }

        public List<InventoryRecord> Records { get; private set; }
    }
}
