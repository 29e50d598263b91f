/*
 * Runs SQL text and returns the first result set as
 * <items><item><Column>value</Column></item></items>, the same shape XmlHelper.GetXMLFromDataTable
 * builds, with encoded column names and CDATA-wrapped values. A null key becomes
 * AppSettings._Config.Constr1 before SqlHelper.GetSQLConnection opens the connection. A query
 * failure returns <error>message</error>, and a connection that is not open returns the plain text
 * System offline!, so callers get a string in every case.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml;

namespace _m
{
    public class XmlQueryExecutor
    {
        public string GetXMLFromQuery(string strQuery, string constr = null)
        {
            if (constr == null)
            {
                constr = AppSettings._Config.Constr1;
            }
            StringBuilder strxml = new StringBuilder(1024);
            SqlConnection con = SqlHelper.GetSQLConnection(constr);
            if (con.State == ConnectionState.Open)
            {
                try
                {
                    SqlCommand objCmd = new SqlCommand(strQuery, con);
                    // CommandTimeout is in seconds; this very large value lets slow procedures run
                    // without timing out in practice.
                    objCmd.CommandTimeout = 9999999;
                    SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                    DataTable dt = new DataTable();
                    objDA.Fill(dt);
                    strxml.Append("<items>");
                    foreach (DataRow row in dt.Rows)
                    {
                        strxml.Append("<item>");
                        foreach (DataColumn c in dt.Columns)
                        {
                            if (row[c] != null)
                            {
                                strxml.Append("<" + XmlConvert.EncodeLocalName(c.ColumnName) + ">" + XmlHelper.CDDATA(row[c].ToString()) + "</" + XmlConvert.EncodeLocalName(c.ColumnName) + ">");
                            }
                        }
                        strxml.Append("</item>");
                    }
                    strxml.Append("</items>");
                    con.Close();
                }
                catch (Exception ex)
                {
                    strxml.Append("<error>" + ex.Message + "</error>");
                    con.Close();
                }
            }
            else
            {
                strxml.Append("System offline!");
                con.Close();
            }
            return strxml.ToString();
        }
    }
}
