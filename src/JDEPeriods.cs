/*
 * Holds the current and previous periods and checks dates against them.
 */
using System;

namespace Brarovo.Integration.JDE
{
    public class JDEPeriods
    {
        public JDEPeriod Previous { get; set; }

        public JDEPeriod Current { get; set; }

        public bool IsEmpty => Previous == null || Current == null;

        public bool IsCorrect(DateTime dateTime, DateTime maxAmendmentDate)
        {
            // Returns false when either period is null. Otherwise dateTime must fall inside
            // Current and maxAmendmentDate inside Previous, with both bounds inclusive.
            return !IsEmpty && CorrectDate(dateTime, Current) && CorrectDate(maxAmendmentDate, Previous);
        }

        private bool CorrectDate(DateTime dateTime, JDEPeriod period)
        {
            return dateTime >= period.WeekStart && dateTime <= period.WeekEnd;
        }
    }
}
