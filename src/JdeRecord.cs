/*
 * Row of the table mapped by JdeRecordMap. Its properties are virtual so NHibernate can proxy
 * them. Identity rests on the four composite-key properties VNEDUS, VNEDBT, VNEDTN and VNEDLN.
 */
using System;


namespace Brarovo.Integration.JDE
{
    /// <summary>
    /// base entity for JDE
    /// </summary>
    public class JdeRecord
    {
        public virtual string VNEDUS { get; set; }

        public virtual string VNEDTN { get; set; }

        public virtual string VNEDBT { get; set; }

        public virtual int VNEDLN { get; set; }

        public virtual string VNEDSP { get; set; }

        public virtual string VNEDTC { get; set; }

        public virtual string VNEDTR { get; set; }

        public virtual string VNKCO { get; set; }

        public virtual string VNDCT { get; set; }

        public virtual DateTime VNDGJ { get; set; }

        public virtual string VNCO { get; set; }

        public virtual string VNANI { get; set; }

        public virtual string VNAM { get; set; }

        public virtual string VNAID { get; set; }

        public virtual string VNMCU { get; set; }

        public virtual string VNOBJ { get; set; }

        public virtual string VNSUB { get; set; }

        public virtual string VNCRCD { get; set; }

        public virtual decimal VNAA { get; set; }

        public virtual decimal VNU { get; set; }

        public virtual string VNEXA { get; set; }

        public virtual string VNEXR { get; set; }

        public virtual int VNDGM { get; set; }

        public virtual int VNDGD { get; set; }

        public virtual int VNDGY { get; set; }

        public virtual int VNDG { get; set; }

        /// <summary>
        /// Sets the fields that do not depend on the posting. JdeRecordCreator.Create sets the same
        /// literals itself, except VNANI and VNAID, which it leaves null instead of empty.
        /// </summary>
        public virtual void InitDefaults()
        {
            this.VNEDUS = "GP GL";
            this.VNEDSP = "0";
            this.VNEDTC = "A";
            this.VNEDTR = "J";
            this.VNANI = string.Empty;
            this.VNAM = "5";
            this.VNAID = string.Empty;
            this.VNU = Decimal.Zero;
        }

        /// <summary>
        /// Compares only the composite-key properties that NHibernate uses as the id, so two
        /// records with the same key but different amounts are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var jdeRecord = obj as JdeRecord;
            if (jdeRecord != null && this.VNEDUS == jdeRecord.VNEDUS && this.VNEDBT == jdeRecord.VNEDBT && this.VNEDTN == jdeRecord.VNEDTN && this.VNEDLN == jdeRecord.VNEDLN)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Each step is (result * 31) XOR the next key's hash, because * binds tighter than ^,
            // and unchecked lets the product wrap. The three string keys must be non-null or
            // hashing throws NullReferenceException.
            unchecked
            {
                var result = typeof(JdeRecord).GetHashCode();
                result = result * 31 ^ VNEDUS.GetHashCode();
                result = result * 31 ^ VNEDBT.GetHashCode();
                result = result * 31 ^ VNEDTN.GetHashCode();
                result = result * 31 ^ this.VNEDLN.GetHashCode();
                return result;
            }
        }
    }
}
