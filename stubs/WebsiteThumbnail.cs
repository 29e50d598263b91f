// Replacement for the outside WebsiteThumbnail library: renders a page with Debian's headless chromium
// at the browser size and scales the picture to the thumbnail size.
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace WebsiteThumbnail
{
    public class WebsiteThumbnailImageGenerator
    {
        // null when chromium gives no picture
        public static Bitmap GetWebSiteThumbnail(string url, int browserWidth, int browserHeight, int thumbnailWidth, int thumbnailHeight)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string png = Path.Combine(dir, "page.png");
            Directory.CreateDirectory(dir);
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("chromium",
                    "--headless --no-sandbox --disable-gpu --hide-scrollbars --no-first-run --disable-background-networking"
                    + " --disable-component-update --disable-sync --user-data-dir=\"" + Path.Combine(dir, "profile") + "\""
                    + " --screenshot=\"" + png + "\" --window-size=" + browserWidth + "," + browserHeight + " \"" + url + "\"");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process chromium = Process.Start(start))
                {
                    chromium.StandardOutput.ReadToEndAsync();
                    chromium.StandardError.ReadToEnd();
                    if (!chromium.WaitForExit(60000))
                    {
                        chromium.Kill();
                    }
                }
                if (!File.Exists(png))
                {
                    return null;
                }
                using (Image page = Image.FromFile(png))
                {
                    Bitmap thumbnail = new Bitmap(thumbnailWidth, thumbnailHeight);
                    using (Graphics g = Graphics.FromImage(thumbnail))
                    {
                        g.DrawImage(page, 0, 0, thumbnailWidth, thumbnailHeight);
                    }
                    return thumbnail;
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
