/*
 * FluentNHibernate mappings from staging tables to employee records and to weekly-banking tender
 * records. Tender cash and tender records share one base map that uses union-subclass inheritance.
 * Each subclass therefore has its own table, which holds the base key and columns. The
 * MappingTypes class sorts the map classes into three lists, one for each export target.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Brarovo.Integration.JDE
{
    /// <summary>
    /// The members are virtual so NHibernate can create proxy subclasses that override them.
    /// </summary>
    public class EmployeeRecord
    {
        public virtual DateTime InsertDate { get; set; }

        public virtual string DepartmentCode { get; set; }

        public virtual string FirstName { get; set; }

        public virtual string LastName { get; set; }

        public virtual string JobRole { get; set; }

        public virtual DateTime? TerminationDate { get; set; }

        public virtual DateTime? DateOfBirth { get; set; }

        public virtual string PayrollId { get; set; }

        public virtual string BraratroId { get; set; }

        public virtual string DepartmentName { get; set; }

        public virtual int MaximumWeeklyHours { get; set; }
    }

    public class EmployeeRecordMap : ClassMap<EmployeeRecord>
    {
        public EmployeeRecordMap()
        {
            Table(@"BRARATRO_EMPLOYEE_IMPORT_STG1");
            // The 36-character id column is the primary key, so each BraratroId can occur only once
            // in the staging table.
            Id(record => record.BraratroId, "braratro_guid").CustomSqlType("varchar2(36)");
            // Every column marked Not.Nullable must be set before saving; the remaining reference
            // and nullable properties may be null.
            Map(record => record.InsertDate, @"insert_dt").Not.Nullable().CustomSqlType("timestamp(6)");
            Map(record => record.DepartmentCode, @"store_id").Not.Nullable();
            Map(record => record.FirstName, @"firstname").Not.Nullable().CustomSqlType("varchar2(50)");
            Map(record => record.LastName, @"lastname").Not.Nullable().CustomSqlType("varchar2(50)");
            Map(record => record.JobRole, @"job_role").Not.Nullable().CustomSqlType("varchar2(50)");
            // Nullable DateTime? properties map to columns that accept nulls, such as when there
            // is no termination date.
            Map(record => record.TerminationDate, @"termination_date").CustomSqlType("date");
            Map(record => record.DateOfBirth, @"date_of_birth").CustomSqlType("date");
            Map(record => record.PayrollId, @"payroll_id").CustomSqlType("varchar2(20)");
            Map(record => record.DepartmentName, @"department").CustomSqlType("varchar2(100)");
            // A non-nullable int with no custom SQL type, so an unset value is stored as 0.
            Map(record => record.MaximumWeeklyHours, @"MAXIMUMWEEKLYHOURS");
        }
    }

    public static class MappingTypes
    {
        public static List<Type> JdeTypes = new List<Type>
        {
            typeof(JdeRecordMap),
        };

        public static List<Type> WbTypes = new List<Type>
        {
            typeof(TenderBaseEntityMap),
            typeof(TenderCashRecordMap),
            typeof(TenderRecordMap),
            typeof(TenderDiffRecordMap),
        };

        public static List<Type> EmployeeTypes = new List<Type>
        {
            typeof(EmployeeRecordMap),
        };
    }

    public class TenderDiffRecordMap : ClassMap<TenderDiffRecord>
    {
        public TenderDiffRecordMap()
        {
            Table(@"WEEKLY_BNK_SLS_TNDR_DIFF_STG1");
            // One diff row per store per business date; a second row with the same pair clashes
            // with the key.
            CompositeId()
                .KeyProperty(e => e.BusinessDate, "BUSINESS_DATE")
                .KeyProperty(e => e.StoreId, "STORE_ID");
            Map(e => e.TenderTotal, "TENDER_TOTAL");
            Map(e => e.GrossSales, "GROSS_SALES");
            Map(e => e.GuestCheckNotClosed, "GUEST_CHECK_NOT_CLOSED");
            Map(e => e.InsertDt, "INSERT_DT");

        }
    }

    /// <summary>
    /// Under union-subclass mapping this table repeats all base columns (the three key columns,
    /// AMOUNT and INSERT_DT).
    /// </summary>
    public class TenderRecordMap : SubclassMap<TenderRecord>
    {
        public TenderRecordMap()
        {
            Table(@"WEEKLY_BANK_TENDERS_STG1");
        }
    }

    /// <summary>
    /// Empty subclass whose only role is to send rows of the same shape to a different table.
    /// </summary>
    public class TenderCashRecord : TenderBaseEntity
    {
    }

    public class TenderCashRecordMap : SubclassMap<TenderCashRecord>
    {
        public TenderCashRecordMap()
        {
            Table(@"WEEKLY_BANK_CASH_MGT_STG1");
        }
    }

    public class TenderRecord : TenderBaseEntity
    {
    }

    public class TenderBaseEntityMap : ClassMap<TenderBaseEntity>
    {
        public TenderBaseEntityMap()
        {
            // Each concrete subclass gets a complete table of its own, and no base table is used.
            UseUnionSubclassForInheritanceMapping();
            // Tender type is part of the key, so each table holds one row per date, store and
            // tender type.
            CompositeId()
                .KeyProperty(e => e.BusinessDate, "BUSINESS_DATE")
                .KeyProperty(e => e.StoreId, "STORE_ID")
                .KeyProperty(e => e.TenderType, "TENDER_TYPE");
            Map(e => e.Amount, "AMOUNT");
            Map(e => e.InsertDt, "INSERT_DT");
        }
    }
}
