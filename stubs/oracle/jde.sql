-- Stand-in of the JDE Oracle schema on PostgreSQL: the table the plug-in's JdeRecordMap writes.
-- VNDG# is quoted because PostgreSQL can't read '#' unquoted; the Oracle client replacement
-- quotes it the same way.
CREATE TABLE IF NOT EXISTS f0911z1 (
    vnedus varchar(10) NOT NULL,
    vnedbt varchar(15) NOT NULL,
    vnedtn varchar(22) NOT NULL,
    vnedln integer NOT NULL,
    vnaa numeric(15, 2),
    vnaid varchar(8),
    vnam varchar(1),
    vnani varchar(29),
    vnco varchar(5),
    vncrcd varchar(3),
    vndct varchar(2),
    vnu numeric(15, 2),
    vnsub varchar(8),
    vnobj varchar(6),
    vnmcu varchar(12),
    vnkco varchar(5),
    vnexr varchar(30),
    vnexa varchar(30),
    vnedtr varchar(1),
    vnedtc varchar(1),
    vnedsp varchar(1),
    vndgy integer,
    vndgm integer,
    vndgd integer,
    vndgj timestamp(0),
    "vndg#" integer,
    PRIMARY KEY (vnedus, vnedbt, vnedtn, vnedln)
);
