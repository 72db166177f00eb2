-- The tables of pumaEDevlet. Plain SQL that SQL Server and SQLite both take.
create table ED_StokBirim (
  Kod nvarchar(20) not null primary key,
  Isim nvarchar(100)
);

create table ED_VergiIstisna (
  Kod int not null primary key,
  Isim nvarchar(200)
);

create table NesneVergiIstisna (
  NesneTip nvarchar(20) not null,
  NesneID bigint not null,
  KalemNo int not null,
  IstisnaKod int,
  IstisnaBilgi nvarchar(200),
  primary key (NesneTip, NesneID, KalemNo)
);
