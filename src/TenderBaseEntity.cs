/*
 * Holds one tender amount for a store, business date and tender type.
 */
using System;

namespace Brarovo.Integration.JDE {
    //Основной класс для различиных сведений по суммам оплат и типах работы
    public class TenderBaseEntity
    {
        public virtual DateTime BusinessDate { get; set; }

        public virtual int StoreId { get; set; }

        public virtual decimal Amount { get; set; }

        public virtual int TenderType { get; set; }

        public virtual DateTime InsertDt { get; set; }

        public override bool Equals(object obj)
        {
            // Null or an object of another type is not equal.
            var tr = obj as TenderBaseEntity;
            // Identity is store, tender type and business date. Amount and InsertDt are ignored,
            // so rows that differ only in amount are equal.
            if (tr != null && StoreId == tr.StoreId && TenderType == tr.TenderType && BusinessDate == tr.BusinessDate)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same key fields as Equals: (result * 31) XOR each key's hash,
                // wrapping under unchecked.
                var result = GetType().GetHashCode();
                result = result * 31 ^ StoreId.GetHashCode();
                result = result * 31 ^ TenderType.GetHashCode();
                result = result * 31 ^ BusinessDate.GetHashCode();
                return result;
            }
        }
    }
}
