/*
 * Declares a database helper that runs statements, fills DataTables and reads scalar values. Each
 * call takes optional named parameters and a messageError flag, and LastError returns a string the
 * caller can read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SQL
{
    public interface ISqlData
    {
        void SetConnectionString(string connectionString);
        string LastError();

        bool RunSql(string query, Dictionary<string, object> parameters = null, bool messageError = false);

        DataTable GetDataTable(string query, Dictionary<string, object> parameters = null, string nameTable = "myDataTable", bool messageError = false);

        int GetScalarInt(string query, Dictionary<string, object> parameters = null, int defaultValue = 0, bool messageError = false);
        string GetScalarString(string query, Dictionary<string, object> parameters = null, string defaultValue = "", bool messageError = false);
        /// <summary>
        /// Unlike the int and string getters, this one has no default value parameter.
        /// </summary>
        DateTime GetScalarDateTime(string query, Dictionary<string, object> parameters = null, bool messageError = false);
        bool CompactAndRepairAccessDB(string source, string destination);
    }
}
