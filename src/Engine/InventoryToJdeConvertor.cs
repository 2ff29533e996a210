/*
 * Converts per-department inventory group balances into JDE records for a single date. Convert
 * first folds each department's named group balances into per-type totals using typeGroupsMap,
 * then walks those summaries grouped by date and passes each total to the inherited AddRecord with
 * a running line number. Numbering restarts at startLineNum for each date. lastRecords and
 * amendmentValue are only passed through to AddRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE.Dtos;

namespace Brarovo.Integration.JDE.Engine
{
    public class InventoryToJdeConvertor : BaseJdeConvertor
    {
        private static readonly LogWrapper logWrapper = new LogWrapper(typeof(InventoryToJdeConvertor));
        /// <summary>
        /// Line number given to the first record of every date group; numbering does not continue
        /// from lastRecords.
        /// </summary>
        private readonly int startLineNum;

        public InventoryToJdeConvertor(JdeRecordCreator jdeRecordCreator, int startLineNum) : base(jdeRecordCreator)
        {
            this.startLineNum = startLineNum;
        }

        public List<JdeRecord> Convert(DateTime date, List<DepartmentGroupBalance> data, Dictionary<string, List<string>> typeGroupsMap, List<JdeRecord> lastRecords, int amendmentValue)
        {
            var inventoryData = GetSummaryData(date, data, typeGroupsMap);
            logWrapper.Log.InfoFormat("Inventory data count = {0}", inventoryData.Count);

            var jdeRecords = ToJdeRecords(inventoryData, lastRecords, amendmentValue);
            logWrapper.Log.InfoFormat("JDE records count = {0}", jdeRecords.Count);

            return jdeRecords;
        }

        private List<JdeRecord> ToJdeRecords(List<SummaryInventoryData> summaryData, List<JdeRecord> lastRecords, int amendmentValue)
        {
            var result = new List<JdeRecord>();

            foreach (var g in summaryData
                .OrderBy(d => d.Date)
                .GroupBy(d => d.Date))
            {
                // GetSummaryData stamps every summary with the same date, so there is one group
                // here, or none when data is empty.
                var lineNum = startLineNum;

                foreach (var data in g)
                {
                    foreach (var record in data.Records)
                    {
                        // The increment comes after AddRecord, so the first record of the date is
                        // numbered startLineNum itself, and each later one follows the value
                        // AddRecord returned.
                        lineNum = AddRecord(lineNum, data.Date, record.Account, record.Type, record.Value, lastRecords, amendmentValue, ref result, false);

                        lineNum++;
                    }
                }
            }

            return result;
        }

        private List<SummaryInventoryData> GetSummaryData(DateTime dt, List<DepartmentGroupBalance> data, Dictionary<string, List<string>> typeGroupsMap)
        {
            var result = new List<SummaryInventoryData>();
            foreach (var entry in data)
            {
                var typeBalances = new Dictionary<string, decimal> ();
                foreach (var b in entry.Balance)
                {
                    var groupName = b.Key;
                    // Takes the first map entry whose group list contains this group name, so a
                    // group listed under several types is counted under only one. When nothing
                    // matches, FirstOrDefault yields a default pair with a null Value, which the
                    // check below relies on.
                    var typeGroup = typeGroupsMap.FirstOrDefault(tgkvp => tgkvp.Value.Contains(groupName));
                    
                    if (typeGroup.Value != null)
                    {
                        if (!typeBalances.ContainsKey(typeGroup.Key))
                        {
                            typeBalances[typeGroup.Key] = b.Value;
                        }
                        else
                        {
                            // Balances of several groups mapped to the same type add up, e.g.
                            // groups worth 10 and 5 under one type give 15.
                            typeBalances[typeGroup.Key] = typeBalances[typeGroup.Key] + b.Value;
                        }
                    }
                    else
                    {
                        logWrapper.Log.WarnFormat("Not found {0} inventory group.", groupName);
                    }
                }

                // A department is still added when none of its groups matched, carrying an empty
                // totals dictionary.
                result.Add(new SummaryInventoryData(entry.DepartmentCode, dt, typeBalances));
            }

            return result;
        }

    }
}
