-- Stand-in of the Weekly Banking Oracle schema on PostgreSQL: the staging tables the plug-in's
-- mappings write, and a stand-in of the staging import procedure that only records each call
-- with the number of rows then staged.
CREATE TABLE IF NOT EXISTS weekly_bank_tenders_stg1 (
    business_date timestamp(0) NOT NULL,
    store_id integer NOT NULL,
    tender_type integer NOT NULL,
    amount numeric(15, 2),
    insert_dt timestamp(0),
    PRIMARY KEY (business_date, store_id, tender_type)
);

CREATE TABLE IF NOT EXISTS weekly_bank_cash_mgt_stg1 (LIKE weekly_bank_tenders_stg1 INCLUDING ALL);

CREATE TABLE IF NOT EXISTS weekly_bnk_sls_tndr_diff_stg1 (
    business_date timestamp(0) NOT NULL,
    store_id integer NOT NULL,
    tender_total numeric(15, 2),
    gross_sales numeric(15, 2),
    guest_check_not_closed numeric(15, 2),
    insert_dt timestamp(0),
    PRIMARY KEY (business_date, store_id)
);

CREATE TABLE IF NOT EXISTS braratro_employee_import_stg1 (
    braratro_guid varchar(36) PRIMARY KEY,
    insert_dt timestamp(6) NOT NULL,
    store_id varchar(20) NOT NULL,
    firstname varchar(50) NOT NULL,
    lastname varchar(50) NOT NULL,
    job_role varchar(50) NOT NULL,
    termination_date date,
    date_of_birth date,
    payroll_id varchar(20),
    department varchar(100),
    maximumweeklyhours integer
);

CREATE SCHEMA IF NOT EXISTS weekly_banking_interface_pkg;

CREATE TABLE IF NOT EXISTS weekly_banking_interface_pkg.stg_import_calls (
    id serial PRIMARY KEY,
    called_at timestamp NOT NULL DEFAULT now(),
    tenders integer NOT NULL,
    cash integer NOT NULL,
    diffs integer NOT NULL
);

CREATE OR REPLACE PROCEDURE weekly_banking_interface_pkg.sp_weekly_bank_stg_import()
LANGUAGE sql
AS $$
    INSERT INTO weekly_banking_interface_pkg.stg_import_calls (tenders, cash, diffs)
    SELECT (SELECT count(*) FROM weekly_bank_tenders_stg1),
           (SELECT count(*) FROM weekly_bank_cash_mgt_stg1),
           (SELECT count(*) FROM weekly_bnk_sls_tndr_diff_stg1);
$$;
