/*
 * Maps JdeRecord onto table F0911Z1 with FluentNHibernate. Each column takes its property's name,
 * except VNDG.
 */
using FluentNHibernate.Mapping;

namespace Brarovo.Integration.JDE
{
    //Класс формата маппинга записи выгрузки для JDE
    public class JdeRecordMap : ClassMap<JdeRecord>
    {
        public JdeRecordMap()
        {
            // The composite key uses the same four properties that JdeRecord.Equals and
            // GetHashCode compare.
            Table("F0911Z1");
            //Composite Id fields
            this.CompositeId().KeyProperty(e => e.VNEDUS).KeyProperty(e => e.VNEDBT).KeyProperty(e => e.VNEDTN).KeyProperty(e => e.VNEDLN);
            //Another fields
            this.Map(e => e.VNAA);
            this.Map(e => e.VNAID);
            this.Map(e => e.VNAM);
            this.Map(e => e.VNANI);
            this.Map(e => e.VNCO);
            this.Map(e => e.VNCRCD);
            this.Map(e => e.VNDCT);
            this.Map(e => e.VNU);
            this.Map(e => e.VNSUB);
            this.Map(e => e.VNOBJ);
            this.Map(e => e.VNMCU);
            this.Map(e => e.VNKCO);
            this.Map(e => e.VNEXR);
            this.Map(e => e.VNEXA);
            this.Map(e => e.VNEDTR);
            this.Map(e => e.VNEDTC);
            this.Map(e => e.VNEDSP);
            this.Map(e => e.VNDGY);
            this.Map(e => e.VNDGM);
            this.Map(e => e.VNDGD);
            this.Map(e => e.VNDGJ);
            // A C# property name cannot contain #, so VNDG is bound to column VNDG# explicitly.
            this.Map(e => e.VNDG, "VNDG#");
        }
    }
}
