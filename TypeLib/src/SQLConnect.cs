using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using TypeLib;

public class SqlConnect
{
        /// <summary>
        /// Задержка при подключении к базе - отображение меню
        /// </summary>
        private SQLConnectWait.FrmWait _frmWait;

        /// <summary>
        /// Строка подключения
        /// </summary>
        private readonly string _cntString;

        private string _lastTextError;
        private bool _lastError;

        public bool MessageError(bool messageError)
        {
            return messageError && Environment.UserInteractive;
        }

        /// <summary>
        /// Установить значение _cncSql строкой подключения
        /// </summary>
        /// <param name="cntString">Строка подключения к базе</param>
        public SqlConnect(string cntString)
        {
            _cntString = cntString;
        }

        /// <summary>
        /// Установить строку соединения по входным параметрам
        /// </summary>
        public SqlConnect(string nameServer,string nameData, bool autenfications = true, string login = "",
                          string password = "", int connectTimeout = -1)
        {
            _cntString = CreateConnectionString(nameServer, nameData, autenfications, login, password, connectTimeout);
        }

        public bool IsConfig
        {
            get { return _cntString != ""; }
        }

        public bool WaitConnect
        {
            get { return _frmWait != null; }
        }

        public string LastTextError
        {
            get { return _lastTextError; }
        }

        public bool LastError
        {
            get { return _lastError; }
        }

        public string GetConnectionString()
        {
            return _cntString;
        }


        /// <summary>
        /// Запуск диалога ожидание подключения к базе при длительном обрыве
        /// </summary>
        /// <param name="connectionString">Строка подключения к базе</param>
        /// <param name="caption"></param>
        private void StartWait(string connectionString, string caption)
        {
            if (_frmWait != null | !Environment.UserInteractive) return;
            _frmWait = new SQLConnectWait.FrmWait(GetConnectionString(connectionString, 1), caption) {Cursor = Cursors.WaitCursor};
            _frmWait.StopError += delegate(object snd, EventArgs arg)
            {
                _frmWait.Close();
                _frmWait.Dispose();
                _frmWait = null;
            };
            _frmWait.ShowDialog();
        }

        /// <summary>
        /// Управляющий запрос к базе на существующем подключении SQL
        /// </summary>
        public bool RunSql(string command)
        {
            return RunSql(command, null);
        }

        /// <summary>
        /// Управляющий запрос к базе (0) на существующем подключении SQL
        /// </summary>
        public bool RunSql(string command, params SqlParameter[] parameters)
        {
            return RunSql(command, parameters, true);
        }

        /// <summary>
        /// Управляющий запрос к базе (0) на существующем подключении SQL
        /// </summary>
        public bool RunSql(string command, SqlParameter[] parameters = null, SqlConnection connExist = null)
        {
            return RunSql(command, parameters, true, 10, 1, false, connExist);
        }

        /// <summary>
        /// Управляющий запрос к базе (0) на существующем подключении SQL
        /// </summary>
        public bool RunSql(string command, SqlParameter[] parameters = null, bool messageError = true, int commandTimeout = 10,
            int connectTimeOut = 1, bool noWait = false, SqlConnection connExist = null)
        {
            string connectionString = GetConnectionString(_cntString, connectTimeOut);

            _lastTextError = "";
            _lastError = false;

            while (true)
            {
                SqlConnection _myCnn = connExist == null ? new SqlConnection(connectionString) : connExist;
                try
                {
                    if (!WaitConnect)
                    {
                        using (SqlCommand myCmd = new SqlCommand(command, _myCnn) {CommandTimeout = commandTimeout})
                        {
                            // Добавить параметры
                            if (parameters != null) myCmd.Parameters.AddRange(parameters);
                            // A retry adds the same parameters to its own new command
                            myCmd.Disposed += delegate { myCmd.Parameters.Clear(); };
                            if (_myCnn.State != ConnectionState.Open)
                                _myCnn.Open();

                            // Запустить команда в потоке
                            myCmd.ExecuteNonQuery();
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    _lastTextError = ex.Message;
                    _lastError = true;
                    if (ExceptionBreak(ex, connectionString, messageError, noWait)) return false;
                }
                finally
                {
                    if (connExist == null)
                    {
                        _myCnn.Close();
                        _myCnn.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Получить скалярное значение
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <param name="messageError"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="connectTimeOut"></param>
        /// <param name="noWait"></param>
        /// <returns></returns>
        public object GetScalar(string select, SqlParameter[] parameters = null, object defaultValue = null, bool messageError = true,
                                      int commandTimeout = 10, int connectTimeOut = 1,
                                      bool noWait = false)
        {

            string connectionString = GetConnectionString(_cntString, connectTimeOut);

            object val = defaultValue;

            _lastTextError = "";
            _lastError = false;

            while (true)
            {
                try
                {
                    if (!WaitConnect)
                    {
                        using (var myCnn = new SqlConnection(connectionString))
                        {
                            using (SqlCommand myCmd = new SqlCommand(select, myCnn) {CommandTimeout = commandTimeout})
                            {
                                // Добавить параметры
                                if (parameters != null) myCmd.Parameters.AddRange(parameters);
                                myCmd.Disposed += delegate { myCmd.Parameters.Clear(); };

                                myCnn.Open();

                                val = myCmd.ExecuteScalar();
                                if (val != null && val.GetType() != typeof (DBNull)) return val;
                                return defaultValue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (QueryGivenUp(ex, connectionString, messageError, noWait)) break;
                }
            }
            return val;
        }

        /// <summary>
        /// Получить дату из базы (0) подключении SQL
        /// </summary>
        public DateTime GetScalarDateTime(string select)
        {
            var defaultDate = DateTime.Parse("01.01.1900");
            return GetScalarDateTime(select, null, defaultDate);
        }

        /// <summary>
        /// Получить скалярное значение (DateTime) из базы по умолчанию подключении SQL
        /// </summary>
        public DateTime GetScalarDateTime(string select, DateTime defaultValue)
        {
            return Convert.ToDateTime(GetScalar(select, null, defaultValue));
        }

        /// <summary>
        /// Получить скалярное значение (DateTime) из базы по умолчанию подключении SQL
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// </summary>
        public DateTime GetScalarDateTime(string select, SqlParameter[] parameters, DateTime defaultValue)
        {
            return Convert.ToDateTime(GetScalar(select, parameters, defaultValue));
        }

        /// <summary>
        /// Получить скалярное значение из базы по умолчанию подключении SQL
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters">Массив параметров</param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <param name="messageError"></param>
        public int GetScalarInt(string select, SqlParameter[] parameters = null, int defaultValue = 0, bool messageError = true)
        {
            return Convert.ToInt32(GetScalar(select, parameters, defaultValue, messageError));
        }

        /// <summary>
        /// Получить строку по умолчанию подключении SQL
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns></returns>
        public long GetScalarLong(string select, SqlParameter[] parameters = null, long defaultValue = 0)
        {
            object o = GetScalar(select, parameters, defaultValue);
            return (long)Convert.ChangeType(o, Type.GetType("System.Int64"));
        }

        /// <summary>
        ///  Получить строку по умолчанию подключении SQL
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns></returns>
        public string GetScalarStr(string select, SqlParameter[] parameters = null, string defaultValue = "")
        {
            return GetScalar(select, parameters, defaultValue).ToString();
        }

        /// <summary>
        /// Получить логический тип
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns></returns>
        public bool GetScalarBoolean(string select, SqlParameter[] parameters = null, bool defaultValue = false)
        {
            object o = GetScalar(select, parameters, defaultValue);
            return (bool)Convert.ChangeType(o, Type.GetType("System.Boolean"));
        }

        /// <summary>
        /// Получить десятичный
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="defaultValue">Значение по умолчанию</param>
        /// <returns></returns>
        public decimal GetScalarDecimal(string select, SqlParameter[] parameters = null, decimal defaultValue = 0M)
        {
            object o = GetScalar(select, parameters, defaultValue);
            return (decimal)Convert.ChangeType(o, Type.GetType("System.Decimal"));
        }




        private string GetConnectionString(string cs, int connectTimeout)
        {
            SqlConnectionStringBuilder cntStr = new SqlConnectionStringBuilder(cs) {ConnectTimeout = connectTimeout};
            return cntStr.ToString();
        }

        public SqlConnection CreateSQLConnection()
        {
            return CreateSQLConnection(_cntString);
        }

        public static SqlConnection CreateSQLConnection(string connectionString)
        {

            var d = new Dbg(connectionString);

            try
            {
                return new SqlConnection(connectionString);
            }
            catch (Exception ex)
            {
                d.SendLogExept(ex);
            }

            return new SqlConnection();
        }

        /// <summary>
        /// Получить таблицу данных из базы подключении SQL
        /// </summary>
        /// <param name="select">Запрос sql</param>
        /// <param name="parameters"></param>
        /// <param name="nameTable"></param>
        /// <param name="messageError"></param>
        /// <param name="commandTimeout"></param>
        /// <param name="connectTimeOut"></param>
        /// <param name="noWait"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public DataTable GetDataTable(string select, SqlParameter[] parameters = null, string nameTable = null, bool messageError = true,
                                      int commandTimeout = 10, int connectTimeOut = 1, bool noWait = false,
                                      DataTable table = null)
        {            
            string connectionString = GetConnectionString(_cntString, connectTimeOut);

            _lastTextError = "";
            _lastError = false;

            if (string.IsNullOrEmpty(nameTable)) nameTable = "MyNewTable";
            if (table == null)
                table = new DataTable(nameTable) { Locale = CultureInfo.InvariantCulture };

            while (true)
            {
                try
                {
                    if (!WaitConnect)
                    {

                        using (var myCnn = new SqlConnection(connectionString))
                        {
                            using (SqlCommand myCmd = new SqlCommand(select, myCnn) {CommandTimeout = commandTimeout})
                            {
                                // Добавить параметры
                                if (parameters != null) myCmd.Parameters.AddRange(parameters);
                                myCmd.Disposed += delegate { myCmd.Parameters.Clear(); };

                                myCnn.Open();

                                var da = new SqlDataAdapter(myCmd);
                                da.Fill(table);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (QueryGivenUp(ex, connectionString, messageError, noWait)) break;
                }
            }

            return table;
        }

        /// <summary>
        /// Получить таблицу данных из базы (0) подключении SQL
        /// </summary>
        public DataSet GetDataSet(string select, SqlParameter[] parameters = null, string nameTable = null, bool onlySchema = false, bool ignoreSchema = false, bool storeProcedure = false, bool messageError = true, int commandTimeout = 10,
                                      int connectTimeOut = 1, bool noWait = false)
        {

            string connectionString = GetConnectionString(_cntString, connectTimeOut);

            _lastTextError = "";
            _lastError = false;

            if (String.IsNullOrEmpty(nameTable)) nameTable = "MyNewTable";

            var dataSet = new DataSet { Locale = CultureInfo.InvariantCulture };
            while (true)
            {
                try
                {
                    if (!WaitConnect)
                    {
                        using (var myCnn = new SqlConnection(connectionString))
                        {
                            using (SqlCommand myCmd = new SqlCommand(select, myCnn) {CommandTimeout = commandTimeout})
                            {
                                // Добавить параметры
                                if (parameters != null) myCmd.Parameters.AddRange(parameters);
                                myCmd.Disposed += delegate { myCmd.Parameters.Clear(); };

                                myCnn.Open();

                                var da = new SqlDataAdapter(myCmd);
                                if (!storeProcedure)
                                {
                                    if (!ignoreSchema) da.FillSchema(dataSet, SchemaType.Source, nameTable);
                                    if (!onlySchema) da.Fill(dataSet, nameTable);
                                }
                                else
                                    da.Fill(dataSet);

                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (QueryGivenUp(ex, connectionString, messageError, noWait)) break;
                }
            }

                    return dataSet;
        }

        /// <summary>
        /// Изменить данные в таблице (0) подключении SQL
        /// </summary>
        public void UpdateDataTable(string select, DataTable dt, bool messageError = true, int commandTimeout = 10, int connectTimeOut = 1, bool noWait = false)
        {
            while (true)
            {
                try
                {
                    if (!WaitConnect)
                    {
                        string connectionString = GetConnectionString(_cntString, connectTimeOut);

                        using (var myCnn = new SqlConnection(connectionString))
                        {
                            // Создать комманду извлечения
                            using (SqlCommand myCmd = new SqlCommand(select, myCnn) {CommandTimeout = commandTimeout})
                            {
                                var da = new SqlDataAdapter(myCmd);

                                SqlCommandBuilder sc = new SqlCommandBuilder(da);
                                da.UpdateCommand = sc.GetUpdateCommand();


                                // Обновляем обычным образом
                                da.SelectCommand.Connection = myCnn;
                                da.Update(dt);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionBreak(ex, _cntString, messageError, noWait)) break;
                }
            }
        }


        /// <summary>
        /// Вернуть id таблицы по ее имени на подключении SQL
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public int GetIdentCurrent(string tableName)
        {
            return GetScalarInt("Select IDENT_CURRENT(@tableName)", new[] {new SqlParameter("@tableName", tableName ?? "")});
        }
        #region "ExceptionSys"

        /// <summary>
        /// ExceptionBreak for a read: a try given up on fails the query and is kept in LastError and
        /// LastTextError; one retried after the wait may still succeed.
        /// </summary>
        private bool QueryGivenUp(Exception ex, string connectionString, bool messageError, bool noWait)
        {
            if (!ExceptionBreak(ex, connectionString, messageError, noWait)) return false;
            _lastTextError = ex.Message;
            _lastError = true;
            return true;
        }

        /// <summary>
        /// Вывод сообщения при ошибке. Создание задержки при подключении
        /// </summary>
        /// 
        // ReSharper disable once MethodTooLong
        private bool ExceptionBreak(Exception ex, string connectionString, bool messageError, bool noWait)
        {
            // Если обрыв коннекта
            if (ex is SqlException)
            {
                SqlException e = (SqlException) ex;
                string str = "Error Connection " + e.Server;
                if (SQLConnectWait.ErrorConnect(e) & !noWait)
                {
                    StartWait(connectionString, e.Message);
                }
                else
                {
                    if (MessageError(messageError) & !SQLConnectWait.ErrorNoMessage(e))
                        MessageBox.Show(ex.Message, str, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return true;
                }
                Application.DoEvents();
            }
            else
            {
                if (MessageError(messageError))
                    MessageBox.Show(ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Процедура формирует SQL-строку подключения к серверу
        /// </summary>
        /// <param name="nameServer">машина на котором расположен сервер</param>
        /// <param name="nameData">база данных (пусто - соединятся при первом запросе условия авторизации</param>
        /// <param name="autenfications">запускать программу используя sql авторизацию или нет</param>
        /// <param name="login">логин используется при автозапуске программы в зависимости от условий авторизации</param>
        /// <param name="password">пороль используется при автозапуске программы в зависимости от условий авторизации 
        ///Определить с правами соединени к серверу возможно или нет</param>
        /// <param name="connectTimeout">-1 не использовать параметр ConnectTimeout</param>
        public static string CreateConnectionString(string nameServer, string nameData, bool autenfications = true, string login = "", string password = "",
                               int connectTimeout = -1)
        {
            var strCnn = new SqlConnectionStringBuilder();
            strCnn.DataSource = nameServer;
            if (nameData != "") strCnn.InitialCatalog = nameData;
            strCnn.IntegratedSecurity = autenfications;
            if (!autenfications)
            {
                strCnn.UserID = login;
                strCnn.Password = password;
            }
            if (connectTimeout != -1) strCnn.ConnectTimeout = connectTimeout;

            return strCnn.ConnectionString;
        }

        /// <summary>
        /// Процедура вывода в буфер запроса для переброски в студию управления
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="sqlPar"></param>
        public static string SqlToManager(string sql, SqlParameter[] sqlPar)
        {

            var sb = new StringBuilder();
            try
            {


                if (sqlPar != null)
                {
                    foreach (SqlParameter p in sqlPar)
                    {
                        if (p == null) continue;
                        if (p.SqlDbType == SqlDbType.DateTime)
                        {
                            sb.AppendLine(String.Format(@"Declare {0} DATETIME; SET {1} = CONVERT(DATETIME, '{2}', 103)",
                                                  p.ParameterName, p.ParameterName, p.SqlValue));
                        }
                        else
                            if (p.SqlDbType == SqlDbType.Int)
                            {
                                sb.AppendLine(String.Format(@"Declare {0} INT; SET {1} = {2}", p.ParameterName,
                                                      p.ParameterName, p.SqlValue));
                            }
                            else
                                if (p.SqlDbType == SqlDbType.Bit) // Нужно указать SDT_BIT, т.к. этот тип не поддерживается в MENU!!!
                                    sb.AppendLine(String.Format(@"Declare {0} BIT; SET {1} = {2}", p.ParameterName,
                                                          p.ParameterName, p.SqlValue.ToString() == "True" ? 1 : 0));
                    }
                }
                sb.AppendLine(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return sb.ToString();
        }
    }
