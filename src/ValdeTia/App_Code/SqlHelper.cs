using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Helper
{
    /// <summary>
    /// Opens the connections named in Web.config and runs stored procedures into DataSets
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Opens the connection string of that name from Web.config
        /// </summary>
        public static SqlConnection OpenConnection(string keyName)
        {
            SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings[keyName].ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs the stored procedure with the values in the order of its parameters and returns every result set
        /// </summary>
        public static DataSet ExecuteDataset(SqlConnection conn, SqlTransaction trans, string spName, params object[] parameterValues)
        {
            SqlCommand cmd = new SqlCommand(spName, conn, trans);
            cmd.CommandType = CommandType.StoredProcedure;
            if (parameterValues != null && parameterValues.Length > 0)
            {
                SqlCommandBuilder.DeriveParameters(cmd);
                cmd.Parameters.RemoveAt("@RETURN_VALUE");
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    cmd.Parameters[i].Value = parameterValues[i] ?? DBNull.Value;
                }
            }
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Closes the connection if it is open; null is allowed
        /// </summary>
        public static void CloseConnection(SqlConnection conn)
        {
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
    }
}
