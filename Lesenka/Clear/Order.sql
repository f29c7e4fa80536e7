-- Order.mdb: the bots (Work) and their orders (Work_Job), as SQL.AdoDB opens it (an SQLite file).
-- The declared types make the reader hand back what the code casts to: TINYINT -> Byte,
-- INT -> Int32, BIGINT -> Int64, DATETIME -> DateTime, NUMERIC -> Decimal.
-- Order.mdb is made from this file with:  sqlite3 Order.mdb < Order.sql
CREATE TABLE [Work] (
  [keyWork] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Val1] VARCHAR(20),
  [Val2] VARCHAR(20),
  [strateg] TINYINT,
  [xmlCurrentSetting] TEXT,
  [DateActivate] DATETIME,
  [DateUpdate] DATETIME,
  [DateDeactivate] DATETIME,
  [GetSalt] VARCHAR(32),
  [Mode] TINYINT DEFAULT 0,
  [Birga] SMALLINT DEFAULT 0,
  [CurrentWorkID] INT DEFAULT 0
);
CREATE TABLE [Work_Job] (
  [keyWork] INT,
  [OrderId] BIGINT,
  [ClientOrderId] VARCHAR(32),
  [Symbol] VARCHAR(40),
  [Quantity] NUMERIC(21, 10),
  [Price] NUMERIC(21, 10),
  [QuantityFilled] NUMERIC(21, 10) DEFAULT 0,
  [Side] TINYINT,
  [Type] TINYINT,
  [TimeInForce] TINYINT,
  [CreateTime] DATETIME,
  [Status] TINYINT,
  [Level] INT,
  [mode] TINYINT DEFAULT 0,
  [CurrentWorkID] INT,
  [Comission1] NUMERIC(21, 10) DEFAULT 0,
  [Comission2] NUMERIC(21, 10) DEFAULT 0,
  [Profit] NUMERIC(21, 10),
  [Ostatok] NUMERIC(21, 10)
);
CREATE INDEX [Work_Job_Work] ON [Work_Job] ([keyWork], [CurrentWorkID]);
