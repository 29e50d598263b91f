using System.IO;
using System.Text;

namespace _m
{
    public class FileHelper
    {
        // text of a file, "" when there is no such file
        public static string ReadFile(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch
            {
                return "";
            }
        }

        // a name fit for a Windows file name: \ / : * ? " < > | and control characters become _
        public static string ValidFileName(string name)
        {
            StringBuilder valid = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                valid.Append(char.IsControl(c) || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c);
            }
            return valid.ToString();
        }

        // the folder part of a file path, written with \ or /
        public static string DirectoryFromFile(string path)
        {
            int i = path.LastIndexOfAny(new char[] { '\\', '/' });
            return i < 0 ? "" : path.Substring(0, i);
        }
    }
}
