using System.Data.SqlClient;

namespace _m
{
    // static calls of XmlHelper and XmlQueryExecutor, handed on to SqlDataAccess
    public class SqlHelper
    {
        public static SqlConnection GetSQLConnection(string strKey)
        {
            return new SqlDataAccess().GetSQLConnection(strKey);
        }

        public static string SafeString(string strString)
        {
            return new SqlDataAccess().SafeString(strString);
        }
    }
}
