/*
 * Reads static text files from app_data/static under the application's physical root and returns
 * what FileHelper.ReadFile gives back. Each method has its own subfolder and extension, and the
 * caller passes only the bare file name.
 */
using System.Web;
using System.Web.Hosting;


//just for finding some static text
namespace _m
{
    public class _Static
    {
        public static string GetAd(string size)
        {
            // The size argument becomes the file name, so "banner" reads
            // app_data/static/ads/banner.txt.
            return FileHelper.ReadFile(HostingEnvironment.ApplicationPhysicalPath + "app_data/static/ads/" + size + ".txt");
        }

        public static string GetXml(string filenameonly)
        {
            return FileHelper.ReadFile(HostingEnvironment.ApplicationPhysicalPath + "app_data/static/xml/" + filenameonly + ".xml");
        }

        public static string GetHtml(string filenameonly)
        {
            return FileHelper.ReadFile(HostingEnvironment.ApplicationPhysicalPath + "app_data/static/html/" + filenameonly + ".html");
        }

        public static string GetTxt(string filenameonly)
        {
            return FileHelper.ReadFile(HostingEnvironment.ApplicationPhysicalPath + "app_data/static/txt/" + filenameonly + ".txt");
        }
    }
}
