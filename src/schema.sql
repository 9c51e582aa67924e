-- The tables and columns that the library's queries read. Dates are text in the form
-- 'yyyy-MM-dd HH:mm:ss', the form in which Microsoft.Data.Sqlite binds a DateTime parameter,
-- so that = and between compare right.
create table tblaccount (idaccount integer primary key, nmaccount text);
create table tblitemaccount (iditemaccount integer primary key, dsItem text);
create table tblcontainer (idcontainer integer primary key, nmcontainer text, idtype integer);
create table printer (idprinter integer primary key, nmprinter text, dsudn text, vlcostperpage real,
    nucolormultiplier real, stcolor integer, idcontainer integer, idaccount integer, iditemaccount integer);
create table tblprinterhdw (idprinterhdw integer primary key, dsmac text, dsserial text, dsdevice text,
    idprinter integer, idaccount integer, iditemaccount integer);
create table tblcounterhdw (idcounterhdw integer primary key, idprinterhdw integer, dtread text,
    vlend integer, vlendbw integer, vlendcolor integer);
create table jobhistory (idprinter integer, idcounterhdw integer, dtstart text, nupages integer,
    nucopies integer, stcolor integer);
create table tblhdwhistory (idprinterhdw integer, idprinter integer, dtlink text);
