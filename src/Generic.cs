/*
 * All database access goes through this class. Each call opens its own MySQL connection from the
 * static ConnectionString, runs one statement and disposes the connection before returning, so no
 * connection or transaction spans two calls. Queries come back as DataTables named by the caller,
 * and statements return the affected row count. Values travel as alternating name/value pairs that
 * CreateCommand binds as parameters.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Torvoza.Fgs.Agent
{
    public static class Generic
    {
        /// <summary>
        /// This is read from the KingShop connection string when the class is first used. It is a
        /// writable field, so later calls can be pointed at another database, as the tests do with
        /// kingshop_test.
        /// </summary>
        public static string ConnectionString = ConfigurationManager.ConnectionStrings["KingShop"].ConnectionString;

        /// <summary>
        /// SELECT fields FROM table WHERE 1=1 后接调用方的条件
        /// </summary>
        public static DataSet GetTableData(string tableName, string fields, string where)
        {
            DataSet ds = new DataSet();
            // where is appended as given, so it must begin with its own " AND ...". An empty where
            // returns every row.
            ds.Tables.Add(Query(tableName, "SELECT " + fields + " FROM " + tableName + " WHERE 1=1" + where));
            return ds;
        }

        /// <summary>
        /// 按主键取数据，主键值为空时取全部
        /// </summary>
        public static DataTable SelectTableDataByID(string tableName, string fields, string keyField, string keyValue)
        {
            if (string.IsNullOrEmpty(keyValue))
            {
                return Query(tableName, "SELECT " + fields + " FROM " + tableName);
            }
            return Query(tableName, "SELECT " + fields + " FROM " + tableName + " WHERE " + keyField + "=@key", "@key", keyValue);
        }

        /// <summary>
        /// 执行查询，parameters为参数名和值交替
        /// </summary>
        public static DataTable Query(string tableName, string sql, params object[] parameters)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = CreateCommand(conn, sql, parameters))
            {
                DataTable dt = new DataTable(tableName);
                // The data adapter opens and closes the connection itself, which is why Query,
                // unlike Execute, never calls Open.
                new MySqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 执行更新，返回影响的行数
        /// </summary>
        public static int Execute(string sql, params object[] parameters)
        {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = CreateCommand(conn, sql, parameters))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        private static MySqlCommand CreateCommand(MySqlConnection conn, string sql, object[] parameters)
        {
            MySqlCommand cmd = new MySqlCommand(sql, conn);
            // Pairs are read two at a time: ("@id", "UR1", "@lgc", 3) binds @id=UR1 and @lgc=3. A
            // null value is sent as DBNull.Value, which writes SQL NULL.
            for (int i = 0; i < parameters.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
