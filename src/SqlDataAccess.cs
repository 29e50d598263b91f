/*
 * Runs ad-hoc SQL text against SQL Server and returns the results as a concatenated string, a row
 * count, a DataTable or a DataSet; it also provides factories for connections and bulk-copy
 * objects. Every query method turns a null connection key into AppSettings._Config.Constr1 and
 * opens a connection through GetSQLConnection. It runs the command only if that connection reports
 * Open. Failures never throw to the caller: they are reported through _Track.NotifyAdmin and
 * become a marker string, zero, or an empty container. SafeString prepares a value for embedding
 * inside a single-quoted SQL literal.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;

namespace _m
{
    public class SqlDataAccess
    {
        /// <summary>
        /// Reads column 0 of every row, not just the first, and joins the values with no separator:
        /// rows "a" and "b" give "ab", and no rows give an empty string. On an exception,
        /// "failed:Unknown error:" plus the message is appended after any values already read. When
        /// the connection did not open, the result is "System offline!".
        /// </summary>
        public string GetQuerFirstRCVal(string strQuery, string constr = null)
        {
            StringBuilder strvals = new StringBuilder(1024);
            if (constr == null)
            {
                constr = AppSettings._Config.Constr1;
            }
            using (SqlConnection con = GetSQLConnection(constr))
            {
                // GetSQLConnection swallows open failures and still returns the connection, so
                // this State check is what keeps the command from running on a closed connection.
                if (con.State == ConnectionState.Open)
                {
                    try
                    {
                        using (SqlCommand objCmd = new SqlCommand(strQuery, con))
                        {
                            SqlDataReader dataReader = objCmd.ExecuteReader();
                            while (dataReader.Read())
                            {
                                strvals.Append(dataReader[0].ToString());
                            }
                            con.Close();
                            con.Dispose();
                            dataReader.Close();

                            objCmd.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        con.Close();
                        con.Dispose();
                        strvals.Append("failed:Unknown error:" + ex.Message);
                        _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message + " Query:" + strQuery);
                    }
                    finally
                    {

                        // Close and Dispose can run here, in the catch block and again at the end
                        // of the using; SqlConnection tolerates repeated calls, so this repetition
                        // has no further effect.
                        con.Close();
                        con.Dispose();
                    }
                }
                else
                {
                    _Track.NotifyAdmin("SQL server connection is Close.");
                    strvals.Append("System offline!");
                    con.Close();
                    con.Dispose();
                }
            }
            return strvals.ToString();
        }
        /// <summary>
        /// Returns ExecuteNonQuery's affected-row count, which is -1 for statements that report no
        /// count. The value 0 comes back when no rows changed, when the connection was not open and
        /// when the command threw, so callers cannot tell these cases apart by the result.
        /// </summary>
        public int ExecuteCommand(string strQuery, string constr = null)
        {
            if (constr == null)
            {
                constr = AppSettings._Config.Constr1;
            }
            int n = 0;
            using (SqlConnection con = GetSQLConnection(constr))
            {
                if (con.State == ConnectionState.Open)
                {
                    try
                    {
                        SqlCommand objCmd = new SqlCommand(strQuery, con);
                        // A timeout of 0 removes the limit, so a long-running statement is waited
                        // on indefinitely.
                        objCmd.CommandTimeout = 0;
                        n = objCmd.ExecuteNonQuery();
                        objCmd.Dispose();
                        con.Close();
                        con.Dispose();
                    }
                    catch (Exception ex)
                    {
                        _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
                        con.Close();
                        con.Dispose();
                    }
                    finally
                    {

                        con.Close();
                        con.Dispose();
                    }
                }
                else
                {
                    _Track.NotifyAdmin("SQL server connection is Close.");
                    con.Close();
                }
            }
            return n;
        }
        /// <summary>
        /// Fills a new DataTable from the first result set and returns it. After a failure or a
        /// closed connection, the table comes back empty, and the admin notice includes the query
        /// text.
        /// </summary>
        public DataTable GetDataTableByQuery(string strSQLQuery, string constr = null)
        {
            if (constr == null)
            {
                constr = AppSettings._Config.Constr1;
            }
            DataTable dt = new DataTable();
            using (SqlConnection con = GetSQLConnection(constr))
            {
                if (con.State == ConnectionState.Open)
                {
                    try
                    {
                        using (SqlCommand objCmd = new SqlCommand(strSQLQuery, con))
                        {
                            SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                            objDA.Fill(dt);
                            objCmd.Dispose();
                            objDA.Dispose();
                            con.Close();
                            con.Dispose();
                        }

                    }
                    catch (Exception ex)
                    {
                        _Track.NotifyAdmin("SQL server Unknown error. dt. " + ex.Message + " Query:" + strSQLQuery);
                        con.Close();
                        con.Dispose();
                    }
                    finally
                    {

                        con.Close();
                        con.Dispose();
                    }
                }
                else
                {
                    _Track.NotifyAdmin("SQL server connection is Close.");
                    con.Close();
                    con.Dispose();
                }
            }

            return dt;
        }
        /// <summary>
        /// Works like GetDataTableByQuery, except that Fill adds one table per result set the query
        /// returns; the failure notice here leaves out the query text.
        /// </summary>
        public DataSet GetDataSetByQuery(string strSQLQuery, string constr = null)
        {
            if (constr == null)
            {
                constr = AppSettings._Config.Constr1;
            }
            DataSet ds = new DataSet();
            using (SqlConnection con = GetSQLConnection(constr))
            {
                if (con.State == ConnectionState.Open)
                {
                    try
                    {
                        using (SqlCommand objCmd = new SqlCommand(strSQLQuery, con))
                        {
                            SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                            objDA.Fill(ds);
                            objDA.Dispose();
                            objCmd.Dispose();
                            con.Close();
                            con.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
                        con.Close();
                        con.Dispose();
                    }
                    finally
                    {

                        con.Close();
                        con.Dispose();
                    }
                }
                else
                {
                    con.Close();
                    con.Dispose();
                    _Track.NotifyAdmin("SQL server connection is Close.");
                }
            }
            return ds;
        }
        /// <summary>
        /// Builds a connection from the decrypted Constr1 with asynchronous processing enabled and
        /// tries to open it. An open failure is only reported, so the returned connection may be
        /// closed and callers must check State.
        /// </summary>
        public SqlConnection GetSQLConnection()
        {
            SqlConnection con = new SqlConnection(_Security.Decrypt(AppSettings._Config.Constr1) + ";asynchronous processing=true");
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {

                _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
            }
            return con;
        }
        /// <summary>
        /// Passes strKey through _Security.Decrypt, so callers supply the same form held in
        /// Constr1, not a plain connection string. Unlike the parameterless overload, this one
        /// appends no asynchronous-processing option.
        /// </summary>
        public SqlConnection GetSQLConnection(string strKey)
        {
            SqlConnection con = new SqlConnection(_Security.Decrypt(strKey));
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {

                _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
            }
            return con;
        }
        /// <summary>
        /// Creates a bulk-copy object on the decrypted Constr1 with KeepIdentity but does not open
        /// it, and source identity values are inserted as given. The object opens its own
        /// connection when writing, the caller owns and disposes it, and null is returned if
        /// construction throws.
        /// </summary>
        public SqlBulkCopy GetSQLBulkCopyConnection()
        {
            try
            {
                SqlBulkCopy objbulkcopy = new SqlBulkCopy(_Security.Decrypt(AppSettings._Config.Constr1), SqlBulkCopyOptions.KeepIdentity);
                return objbulkcopy;
            }
            catch (Exception ex)
            {
                _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Same as the parameterless overload but for a given key and with default options, so the
        /// destination generates identity values itself.
        /// </summary>
        public SqlBulkCopy GetSQLBulkCopyConnection(string key)
        {
            try
            {
                SqlBulkCopy objbulkcopy = new SqlBulkCopy(_Security.Decrypt(key));
                return objbulkcopy;
            }
            catch (Exception ex)
            {
                _Track.NotifyAdmin("SQL server Unknown error. " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Curly apostrophes become straight ones first, so they are doubled too: O’Neil becomes
        /// O'Neil and then O''Neil, ready to sit inside a single-quoted literal.
        /// XmlHelper.ResolveParam then turns each ^^^^ back into a colon, undoing
        /// XmlHelper.MakeParam.
        /// </summary>
        public string SafeString(string strString)
        {
            strString = strString.Replace("’", "'").Replace("'", "''");    
            strString=XmlHelper.ResolveParam(strString);
            return strString;
        }
    }
}
