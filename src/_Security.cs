// Stand-in: the site's settings (connection strings, SMTP password, SMS account) are read as written.
// No decoding is done here; both calls return the value they are handed.
namespace _m
{
    public class _Security
    {
        public static string Decrypt(string value)
        {
            return value;
        }

        public static string DecryptString(string value)
        {
            return value;
        }
    }
}
