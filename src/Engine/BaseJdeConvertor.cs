/*
 * Lets derived converters add records to a result list as differences against records sent
 * earlier. AddRecord builds each record through the shared JdeRecordCreator and matches it against
 * lastRecords on trimmed VNMCU, VNOBJ, VNSUB and VNEDBT. It adds only the change and removes the
 * matched earlier records from lastRecords. CheckNotHandledRecords is called last and fails if any
 * earlier record found no match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Integration.JDE.Dtos;

namespace Brarovo.Integration.JDE.Engine
{
    public abstract class BaseJdeConvertor
    {
        private readonly JdeRecordCreator jdeRecordCreator;

        protected BaseJdeConvertor(JdeRecordCreator jdeRecordCreator)
        {
            this.jdeRecordCreator = jdeRecordCreator;
        }

        protected Int32 AddRecord(Int32 lineNum, DateTime dt, String account, AccountType type, 
            decimal value, List<JdeRecord> lastRecords, Int32 amendmentValue, ref List<JdeRecord> results, Boolean useWeek = true)
        {
            Func<JdeRecord, JdeRecord, bool> jdeComparer =
                (r, a) =>
                    (r.VNMCU.Trim() == a.VNMCU.Trim()) && (r.VNOBJ.Trim() == a.VNOBJ.Trim())
                    && (r.VNSUB.Trim() == a.VNSUB.Trim()) && (r.VNEDBT.Trim() == a.VNEDBT.Trim());
            JdeRecord last = null;
            var jde = jdeRecordCreator.Create(lineNum, dt, account, type, value, amendmentValue, useWeek);
            var recordsToSum = lastRecords.Where(r => jdeComparer(r, jde)).ToList();
            if (recordsToSum.Any())
            {
                // Example: a new VNAA of 100.00 against matched 60.00 and 40.00 gives 0, so
                // nothing is added; against 60.00 alone it gives 40.00, which is added as a new
                // record. Rounding is to two decimals, with halves away from zero.
                var diffSum = Math.Round(jde.VNAA - recordsToSum.Sum(r => r.VNAA), 2, MidpointRounding.AwayFromZero);
                if (diffSum != 0)
                    last = jdeRecordCreator.Create(lineNum, dt, account, type, diffSum, amendmentValue, useWeek);
            }
            else last = jde;                
            lastRecords.RemoveAll(r => jdeComparer(r, jde));
            if (last != null)
                results.Add(last);
            // With nothing added the result is lineNum - 1, otherwise the added record's VNEDLN.
            return last == null ? lineNum - 1 : last.VNEDLN;
        }

        protected void CheckNotHandledRecords(List<JdeRecord> lastRecords)
        {
            if (lastRecords.Any())
                throw new BrarovoException(string.Format("There are not handled records = {0}.", lastRecords.Count));
        }
    }
}
