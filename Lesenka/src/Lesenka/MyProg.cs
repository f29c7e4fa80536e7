/*
 * Holds the application's shared connections and settings, and Start prepares them in order. Start
 * restores any missing database file from the Clear subfolder and backs up Order.mdb. It then
 * opens Jet OLE DB connections, Cnt and sqlRevision to Data.mdb and sqlBot to Order.mdb, and loads
 * key.xml to set MySender.IdKlient. Last, it upgrades the Order.mdb schema in place. If the backup
 * fails, Start returns before creating any connection, leaving these static fields null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using TypeLib;

namespace Lesenka
{
  public class MyProg
  {
    public static SQL.ISqlData sqlNothing;
    public static SQL.ISqlData sqlBot;
    public static SQL.ISqlData sqlRevision;
    public static MyConnect Cnt;
    public static SignalR SignalR;
    /// <summary>
    /// Loaded in Start; its myId becomes MySender.IdKlient.
    /// </summary>
    public static MySetting<SettingKey> SettingKey = new MySetting<SettingKey>("key.xml", true);

    /// <summary>
    /// True only when the host name starts with JALNETIX and the exe folder, after its drive
    /// letter, starts with \Dropbox\proj.
    /// </summary>
    public static bool JalnetixDebug
    {
        get
        {
            // Both sides are upper-cased, so the folder comparison ignores case.
            return Dns.GetHostName().ToUpper().StartsWith("JALNETIX") & Path.GetDirectoryName(Application.ExecutablePath).Substring(1).ToUpper().StartsWith(@":\Dropbox\proj".ToUpper());
        }
    }
    public static bool Jalnetix
    {
        get
        {
            // The same host test as JalnetixDebug, without the folder check.
            return Dns.GetHostName().ToUpper().StartsWith("JALNETIX");
        }
    }

    public static void Start()
    {
      // Перед стартом проверка файлов Data.mdb и Order.mdb в папке
      // Если их нет, но они есть в папке \\Clear, то они туда копируются
      string[] files = { "Data.mdb", "Order.mdb" };
      foreach (string t in files)
      {

        // A file already present is never overwritten, and one missing from both places is passed
        // over silently.
        if (!File.Exists(Application.StartupPath + "\\" + t))
        {
          if (File.Exists(Application.StartupPath + "\\Clear\\" + t))
          {
            File.Copy(Application.StartupPath + "\\Clear\\" + t, Application.StartupPath + "\\" + t);
          }
        }
      }

      // Создание резервной копии
      bool res = FileBackup.FileReserv(new List<string> { Application.StartupPath + @"\Order.mdb" }, Application.StartupPath + @"\Backup");
      if (!res)
      {
        MessageBox.Show("Ошибка резервирования базы");
        return;
      }

      Cnt = new MyConnect();

      // Cnt and sqlRevision both use files[0], Data.mdb; sqlBot uses files[1], Order.mdb.
      Cnt.ConnectionString = "Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + Application.StartupPath + "\\" + files[0];
      sqlRevision = new SQL.AdoDB();
      sqlRevision.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + Application.StartupPath + "\\" + files[0]);
      sqlBot = new SQL.AdoDB();
      sqlBot.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + Application.StartupPath + "\\" + files[1]);

      SettingKey.Load();
      // Any exception reading myId is swallowed, and IdKlient keeps its earlier value.
      try
      {
          MySender.IdKlient = SettingKey.Data.myId;
      }
      catch
      {
      }

      // "where 1=2" returns no rows, only the columns, which is all the presence check needs.
      DataTable dt = sqlBot.GetDataTable("Select * From [Work] where 1=2", null);
      if (!dt.Columns.Contains("Birga"))
      {
        sqlBot.RunSql("ALTER TABLE [Work] ADD COLUMN [Birga] SHORT DEFAULT 0", null);
        // The UPDATE writes 0 into every row that existed before the column was added.
        sqlBot.RunSql("UPDATE [Work] Set [Birga] = 0", null);
      }

      dt = sqlBot.GetDataTable("Select * From [Work_Job] where 1=2", null);
      if (!dt.Columns.Contains("Comission1"))
      {
        // Trailing is split by Side: rows with Side 0 move it to Comission1, Side 1 to Comission2,
        // any other Side keeps 0 in both, and then Trailing is dropped. The presence of Comission1
        // marks this as done, so it runs once.
        sqlBot.RunSql("ALTER TABLE [Work_Job] ADD COLUMN [Comission1] NUMERIC(21, 10) DEFAULT 0", null);
        sqlBot.RunSql("ALTER TABLE [Work_Job] ADD COLUMN [Comission2] NUMERIC(21, 10) DEFAULT 0", null);
        sqlBot.RunSql("UPDATE [Work_Job] Set [Comission1] = 0, [Comission2] = 0", null);
        sqlBot.RunSql("UPDATE [Work_Job] Set [Comission1] = [Trailing] Where Side = 0", null);
        sqlBot.RunSql("UPDATE [Work_Job] Set [Comission2] = [Trailing] Where Side = 1", null);
        sqlBot.RunSql("ALTER TABLE [Work_Job] DROP COLUMN [Trailing]", null);
      }

      // Uses the column list read before the Trailing migration; only dropping Setting is followed
      // by CompactAndRepairAccessDB on Order.mdb with OrderTmp.mdb as its second path.
      if (dt.Columns.Contains("Setting"))
      {
        sqlBot.RunSql("ALTER TABLE [Work_Job] DROP COLUMN [Setting]", null);
        sqlBot.CompactAndRepairAccessDB(string.Format(@"{0}\Order.mdb", Application.StartupPath), string.Format(@"{0}\OrderTmp.mdb", Application.StartupPath));
      }
    }
  }
}
