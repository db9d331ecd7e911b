/*
 * Runs SQL through ADO.NET's provider-independent classes, taking the provider and connection
 * string from a named connection string in the config file. Callers add named parameters, then
 * call one of the execute methods. Each execution opens its own connection and closes it
 * afterwards. After BeginTransaction, every command instead runs on one shared connection inside
 * that transaction until Commit or Rollback closes it. SybaseAccess differs only in which
 * connection string it reads.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace dorteRo.BO
{
    /// <summary> 網站資料庫存取 (web.config 的連線字串 DBAccess) </summary>
    public class DBAccess
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        /// <summary>
        /// Parameters stay on the instance after a command runs, so every later command on the same
        /// object receives all of them again until ClearParameter is called.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        private DbConnection connection;
        private DbTransaction transaction;

        public DBAccess() : this("DBAccess")
        {
        }

        protected DBAccess(string connectionName)
        {
            // A name missing from the config gives a null setting here, so the next line throws a
            // NullReferenceException.
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[connectionName];
            factory = DbProviderFactories.GetFactory(setting.ProviderName);
            connectionString = setting.ConnectionString;
        }

        /// <summary> 讀取系統設定值 (sysConfig) </summary>
        public static string GetConfigValue(string name)
        {
            DBAccess db = new DBAccess();
            db.AddParameter("@Name", name);
            object value = db.DBExecuteScalar("SELECT Value FROM sysConfig WHERE Name = @Name");
            // When no row matches, ExecuteScalar returns null, which gives an empty string. A NULL
            // Value column comes back as DBNull, whose ToString is also empty.
            return value == null ? "" : value.ToString();
        }

        public void AddParameter(string name, object value)
        {
            // A null value is stored as DBNull.Value so that it reaches the database as SQL NULL.
            parameters.Add(new KeyValuePair<string, object>(name, value ?? DBNull.Value));
        }

        public void ClearParameter()
        {
            parameters.Clear();
        }

        public DataTable DBExecuteDataTable(string sql)
        {
            return Execute(sql, command =>
            {
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            });
        }

        public object DBExecuteScalar(string sql)
        {
            return Execute(sql, command => command.ExecuteScalar());
        }

        public int ExecuteNonQuery(string sql)
        {
            return Execute(sql, command => command.ExecuteNonQuery());
        }

        public void BeginTransaction()
        {
            connection = Open();
            // The connection stays open and is reused by Execute for every command until Commit or
            // Rollback.
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            // Must follow BeginTransaction; without it transaction is null and this throws.
            transaction.Commit();
            Close();
        }

        /// <summary> 交易外呼叫時沒有可回復的動作 </summary>
        public void Rollback()
        {
            if (transaction == null)
                return;
            transaction.Rollback();
            Close();
        }

        private DbConnection Open()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            return conn;
        }

        private void Close()
        {
            transaction = null;
            connection.Close();
            connection = null;
        }

        private T Execute<T>(string sql, Func<DbCommand, T> run)
        {
            // Outside a transaction a fresh connection is opened for this one command. Inside one,
            // the shared connection is used, and setting command.Transaction below ties the
            // command to the transaction.
            DbConnection conn = connection ?? Open();
            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Transaction = transaction;
                    foreach (KeyValuePair<string, object> pair in parameters)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = pair.Key;
                        parameter.Value = pair.Value;
                        command.Parameters.Add(parameter);
                    }
                    return run(command);
                }
            }
            finally
            {
                // Only a connection opened by this call is closed here; a transaction's connection
                // stays open for the next command.
                if (connection == null)
                    conn.Close();
            }
        }
    }

    /// <summary> ERP 資料庫存取 (web.config 的連線字串 SybaseAccess) </summary>
    public class SybaseAccess : DBAccess
    {
        public SybaseAccess() : base("SybaseAccess")
        {
        }
    }
}
