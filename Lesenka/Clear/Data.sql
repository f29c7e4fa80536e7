-- Data.mdb: the program's second database (MyProg.sqlRevision), as SQL.AdoDB opens it (an SQLite file).
-- Data.mdb is made from this file with:  sqlite3 Data.mdb < Data.sql
-- Each stock-taking of an exchange account (Revision window): one row per balance, all rows of one
-- stock-taking with the same DateRevision; Bot names the exchange's bot class.
CREATE TABLE [Revision] (
  [Bot] VARCHAR(40),
  [DateRevision] DATETIME,
  [Asset] VARCHAR(20),
  [Free] NUMERIC(21, 10),
  [Locked] NUMERIC(21, 10)
);
