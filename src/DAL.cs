/*
 * Runs SQL Server commands using the connection string read from configuration in the constructor.
 * Each method opens its own connection, runs one command, and the using block closes the
 * connection when the method returns or throws. Row-returning queries come back as a DataSet whose
 * first table is named "s".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace SystemDAL
{
    public class DAL
    {
        /// <summary>
        /// Public and writable, so each later call uses whatever value it holds at that moment.
        /// </summary>
        public string DB;
        public DAL()
        {
            // If configuration has no "db" entry, the indexer yields null and construction fails
            // with a NullReferenceException.
            DB = ConfigurationManager.ConnectionStrings["db"].ToString();
        }

        public int ExecuteNonQuery(string strSql, SqlParameter[] sqlParameter)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection())
                {
                    conn.ConnectionString = DB;
                    conn.Open();

                    SqlCommand com = new SqlCommand(strSql, conn);
                    // AddRange throws on a null array, so callers with no parameters must pass an
                    // empty array.
                    com.Parameters.AddRange(sqlParameter);
                    // Returns the affected row count, or -1 for statements other than INSERT,
                    // UPDATE and DELETE.
                    return com.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public DataSet ExecuteDataSet(string strSql, SqlParameter[] sqlParameter)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = DB;
                conn.Open();
                try
                {
                    SqlCommand com = new SqlCommand(strSql, conn);
                    com.Parameters.AddRange(sqlParameter);
                    SqlDataAdapter sda = new SqlDataAdapter();
                    sda.SelectCommand = com;
                    DataSet ds = new DataSet();
                    // The first result set fills table "s", and any further result sets become
                    // "s1", "s2", and so on.
                    sda.Fill(ds, "s");
                    return ds;
                }
                catch (SqlException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Like ExecuteDataSet, but sends strSql with no parameters attached.
        /// </summary>
        public DataSet ExecuteDataSetSql(string strSql)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = DB;
                conn.Open();
                try
                {
                    SqlCommand com = new SqlCommand(strSql, conn);
                    SqlDataAdapter sda = new SqlDataAdapter();
                    sda.SelectCommand = com;
                    DataSet ds = new DataSet();
                    sda.Fill(ds, "s");
                    return ds;
                }
                catch (SqlException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
    }
}
