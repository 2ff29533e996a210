using System;

namespace Brarovo.Integration.JDE
{
    //Класс для расчета разницы между общей суммой по чекам и суммой по только закрытым чекам по отделениям с каждой бд за определенные даты
    public class TenderDiffRecord
    {
        /// <summary>
        /// Equality and the hash use only StoreId and BusinessDate, so two rows for the same store
        /// and day count as the same entity to NHibernate.
        /// </summary>
        public virtual DateTime BusinessDate { get; set; }

        public virtual int StoreId { get; set; }

        public virtual decimal GrossSales { get; set; }

        public virtual decimal TenderTotal { get; set; }

        public virtual decimal GuestCheckNotClosed { get; set; }

        public virtual DateTime InsertDt { get; set; }

        public override bool Equals(object obj)
        {
            var tr = obj as TenderDiffRecord;
            if (tr != null && StoreId == tr.StoreId && BusinessDate == tr.BusinessDate)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = typeof(TenderDiffRecord).GetHashCode();
                result = result * 31 ^ StoreId.GetHashCode();
                result = result * 31 ^ BusinessDate.GetHashCode();
                return result;
            }
        }
    }
}
