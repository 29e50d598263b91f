/*
 * Runs page helpers from _WebPage, _Static and XmlHelper inside a hosted request, then checks the
 * status, headers, body and returned text of each reply. Get sends one request whose argument and
 * user agent steer the helper. Result is the job's return value and is null when the helper ended
 * the response. Files the helpers read are first written into the site folder with WebSite.Write.
 * Bundle tests loop: each missing css or js file that a job reports is created, the job is rerun
 * until it finishes, and the gzipped body is then compared with those files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.IO;
using System.Text;
using System.Web;
using _m;
using Xunit;

public class WebJobsTests
{
    /// <summary>
    /// Defaults to a desktop Chrome agent, so helpers take their non-IE, non-mobile branch unless a
    /// test passes another agent.
    /// </summary>
    static WebSite.Reply Get(Func<string, string> job, string arg = "", string agent = "Mozilla/5.0 (X11; Linux x86_64) Chrome/120.0")
    {
        return WebSite.Host.Get(job, arg, agent);
    }

    [Fact]
    public void StaticSnippets()
    {
        WebSite.Write("app_data/static/ads/300x250.txt", "ad");
        WebSite.Write("app_data/static/xml/a.xml", "<a/>");
        WebSite.Write("app_data/static/html/a.html", "<p>a</p>");
        WebSite.Write("app_data/static/txt/a.txt", "text");
        // The last GetTxt names a file that does not exist and yields an empty string, which
        // leaves the trailing bar.
        Assert.Equal("ad|<a/>|<p>a</p>|text|", Get(a => _Static.GetAd("300x250") + "|" + _Static.GetXml("a") + "|" + _Static.GetHtml("a") + "|" + _Static.GetTxt("a") + "|" + _Static.GetTxt("none")).Result);
    }

    [Fact]
    public void RolesAndStatus()
    {
        // Stores a non-empty argument as the session atype before NotForUser runs; an empty
        // argument leaves the session untouched.
        Func<string, string> gate = a => { if (a != "") HttpContext.Current.Session["atype"] = a; _WebPage.NotForUser(); return "rendered"; };
        foreach (string role in new[] { "user", "agent", "" })
        {
            // The roles user and agent, and no role at all, each get 404 and a null Result, so the
            // response ended before the job could return.
            WebSite.Reply shut = Get(gate, role);
            Assert.Equal(404, shut.Status);
            Assert.Null(shut.Result);
        }
        Assert.Equal("rendered", Get(gate, "admin").Result);
        // MovedPermanently ends the response with 301 and a Location header, so the job's own
        // return value is dropped.
        WebSite.Reply moved = Get(a => { _WebPage.MovedPermanently("/new"); return "not ended"; });
        Assert.Equal(301, moved.Status);
        Assert.Contains("Location: /new", moved.Headers);
        Assert.Null(moved.Result);
        Assert.Equal(304, Get(a => { _WebPage.NotModified(); return ""; }).Status);
    }

    [Fact]
    public void Minified()
    {
        WebSite.Reply r = Get(a =>
        {
            // Minify runs before anything is written, so every later chunk passes through it.
            _WebPage.Minify();
            HttpResponse response = HttpContext.Current.Response;
            response.Write("<p>  a b </p>  \n <b>x</b>\t<i>");
            response.Flush();
            response.Write("</i>   ");
            response.Flush();
            response.Write(" \n<u>y</u> end ");
            return "";
        });
        // Only whitespace lying between a closing > and the next < is removed, even when it spans
        // flushes, such as the blanks after </i> and before <u>. Spaces inside text, like those
        // around a b and after end, stay.
        Assert.Equal("<p>  a b </p><b>x</b><i></i><u>y</u> end ", Encoding.UTF8.GetString(r.Body));
    }

    [Fact]
    public void ClientCertificate()
    {
        // Builds a self-signed certificate, valid for one day and signed by its own 2048-bit key,
        // and sends its raw bytes as the client certificate.
        RSA key = new RSACryptoServiceProvider(2048);
        Mono.Security.X509.X509CertificateBuilder builder = new Mono.Security.X509.X509CertificateBuilder(3)
        {
            SerialNumber = new byte[] { 1 }, IssuerName = "CN=client", SubjectName = "CN=client",
            NotBefore = DateTime.Now, NotAfter = DateTime.Now.AddDays(1), SubjectPublicKey = key
        };
        X509Certificate2 made = new X509Certificate2(builder.Sign(key));
        Assert.Equal(made.Thumbprint, WebSite.Host.Get(a => _WebPage.RequestCert().Thumbprint, "", "agent", made.RawData).Result);
        // Without a client certificate, RequestCert gives null.
        Assert.Equal("null", Get(a => _WebPage.RequestCert() == null ? "null" : "cert").Result);
    }

    [Fact]
    public void PageCountErrorGoesToTheResponse()
    {
        // One item over a page size of zero divides by zero. The helper returns 0 and writes the
        // exception message into the body instead of throwing.
        WebSite.Reply r = Get(a => _WebPage.TotlnNofPages("<items><item/></items>", 0).ToString());
        Assert.Equal("0", r.Result);
        Assert.Equal(new DivideByZeroException().Message, Encoding.UTF8.GetString(r.Body));
    }

    [Fact]
    public void BrowserDependentNames()
    {
        Func<string, string> names = a => _WebPage.cssFile() + " " + _WebPage.jsFile() + " " + _WebPage.cssAdminFile() + " " + _WebPage.jsAdminFile() + " " + _WebPage.IsMobileDevice();
        // An MSIE agent selects the -i names and other agents the -c names. Site files have no
        // leading slash while admin files do, and all of them carry _v=7.
        Assert.Equal("csspack/web-i_v=7 jspack/web-i_v=7 /csspack/aweb-i_v=7 /jspack/aweb-i_v=7 False", Get(names, "", "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)").Result);
        Assert.Equal("csspack/web-c_v=7 jspack/web-c_v=7 /csspack/aweb-c_v=7 /jspack/aweb-c_v=7 False", Get(names).Result);
        // iPhone agents and Android Mobile agents count as mobile; a missing agent does not.
        Assert.EndsWith("True", Get(names, "", "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile/15E148").Result);
        Assert.EndsWith("True", Get(names, "", "Mozilla/5.0 (Linux; Android 14; Pixel 8) Mobile Safari/537.36").Result);
        Assert.EndsWith("False", Get(names, "", null).Result);
    }

    [Fact]
    public void SeoTags()
    {
        // The entry for page home has placeholders: the title takes the first value Red, the
        // keywords the second value red, and the description the third value red shoes.
        WebSite.Write("app_data/config/seo.xml", "<items><item page=\"home\"><title><![CDATA[{0} | Shop]]></title><keywords><![CDATA[{0}, shoes]]></keywords><description><![CDATA[About {0}]]></description></item></items>");
        Assert.Equal("<title>Red | Shop</title>" + Environment.NewLine + "<meta name=\"keywords\" content=\"red, shoes\"/>" + Environment.NewLine + "<meta name=\"description\" content=\"About red shoes\"/>",
            Get(a => _WebPage.GetSeoContent(a, "Red", "red", "red shoes"), "home").Result);
        // A page with no entry returns the text empty list.
        Assert.Equal("empty list", Get(a => _WebPage.GetSeoContent(a, "Red", "red", "red shoes"), "other").Result);
    }

    [Fact]
    public void UrlHelpers()
    {
        // The 404 query carries the absolute URL after 404;, built from the request's own scheme,
        // host and port, and only its path /shop/x comes back.
        Assert.Equal("/shop/x", Get(a => { Uri u = HttpContext.Current.Request.Url; return _WebPage.ProccessUrl("/404.aspx?404;" + u.Scheme + "://" + u.Host + ":" + u.Port + "/shop/x"); }).Result);
        // Folders match from the start of the path and ignore case, so /JS/ matches /js/a.js,
        // while /css/ does not match a path where it appears only later.
        Assert.True(_WebPage.IsNotAppFile(new[] { "/css/", "/JS/" }, "/js/a.js"));
        Assert.False(_WebPage.IsNotAppFile(new[] { "/css/" }, "/shop/css/a.css"));
    }

    [Fact]
    public void DataUris()
    {
        string data = "data:image/png;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes("PNGDATA"));
        string full = WebSite.Write("img/a.png", "PNGDATA");
        // The same file is read by relative and by full path. Inside CSS, the quoted
        // url('img/A.png') is swapped for the data URI with its quotes dropped, despite the
        // different letter case.
        Assert.Equal(data + " " + data + " b{background:url(" + data + ")}", Get(a => _WebPage.GetDataImageUrl("img/a.png", false) + " " + _WebPage.GetDataImageUrl(a, true) + " " + _WebPage.GetDataImageCss("b{background:url('img/A.png')}"), full).Result);
        string uri = _WebPage.GetDataImageUrl(new Bitmap(3, 2));
        Assert.StartsWith("data:image/png;base64,", uri);
        // Substring(22) skips the 22-character data:image/png;base64, prefix, so the PNG can be
        // decoded and its size checked.
        Assert.Equal(new Size(3, 2), Image.FromStream(new MemoryStream(Convert.FromBase64String(uri.Substring(22)))).Size);
    }

    // runs a bundle job on a site without css/js folders, writing each file it asks for; gives the files' text in the order read
    static WebSite.Reply Bundle(Func<string, string> job, string agent, List<string> read)
    {
        // Removes both the js and Js spellings so that no file left from an earlier bundle answers
        // a request.
        foreach (string folder in new[] { "css", "js", "Js" })
        {
            if (Directory.Exists(Path.Combine(WebSite.Dir, folder))) Directory.Delete(Path.Combine(WebSite.Dir, folder), true);
        }
        while (true)
        {
            WebSite.Reply r = Get(job, agent);
            // A result starting with ! reports a missing file, given in quotes. Any other result,
            // or an ended response, finishes the loop.
            if (r.Result == null || !r.Result.StartsWith("!")) return r;
            string path = Regex.Match(r.Result, "\"(.*)\"").Groups[1].Value;
            // Each file holds its own name as a comment, a tab, a rule with an image url and a
            // newline, so tests can tell how each file was shaped.
            read.Add("/*" + Path.GetFileName(path) + "*/\tb{background:url(img/a.png)}\n");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The recorded text is written where the job looked, and then the job reruns.
            File.WriteAllText(path, read[read.Count - 1]);
        }
    }

    static void AssertBundle(Func<string, string> job, string agent, string type, Func<string, string> shape)
    {
        List<string> read = new List<string>();
        WebSite.Reply r = Bundle(job, agent, read);
        // The body is gzip. Unpacked, it must equal every read file after shape, joined in read
        // order.
        Assert.Equal(string.Concat(read.ConvertAll(f => shape(f))), new StreamReader(new GZipStream(new MemoryStream(r.Body), CompressionMode.Decompress)).ReadToEnd());
        Assert.Contains("Content-Type: " + type, r.Headers);
        Assert.Contains("Content-Encoding: gzip", r.Headers);
        Assert.Contains("Last-Modified: Tue, 01 Dec 2026 10:00:00 GMT", r.Headers);
        // The cache lifetime must be about one year: between 364 and 366 days, that is 31449600 to
        // 31622400 seconds.
        Assert.InRange(long.Parse(Regex.Match(r.Headers, "max-age=(\\d+)").Groups[1].Value), 364 * 86400L, 366 * 86400L);
    }

    [Fact]
    public void CssBundles()
    {
        WebSite.Write("img/a.png", "PNGDATA");
        string data = "data:image/png;base64," + Convert.ToBase64String(Encoding.ASCII.GetBytes("PNGDATA"));
        // plain drops tabs and newlines; inlined also swaps img/a.png for its data URI.
        Func<string, string> plain = f => f.Replace("\t", "").Replace("\n", ""), inlined = f => plain(f).Replace("img/a.png", data);
        // Agent x gets minified CSS with images inlined, agent i gets minified CSS with the url
        // left in place, and BindCSS with true leaves the files unchanged.
        AssertBundle(a => { _WebPage.BindCSS(a, false); return ""; }, "x", "text/css", inlined);
        AssertBundle(a => { _WebPage.BindCSS(a, false); return ""; }, "i", "text/css", plain);
        AssertBundle(a => { _WebPage.BindCSS(a, true); return ""; }, "x", "text/css", f => f);
        AssertBundle(a => { _WebPage.BindAdminCSS(a); return ""; }, "x", "text/css", inlined);
        AssertBundle(a => { _WebPage.BindAdminCSS(a); return ""; }, "i", "text/css", plain);
    }

    [Fact]
    public void JsBundles()
    {
        AssertBundle(a => { _WebPage.BindJs(a, false); return ""; }, "x", "application/javascript", f => f);
        AssertBundle(a => { _WebPage.BindJs(a, true); return ""; }, "x", "application/javascript", f => f);
        // Admin JS adds a newline after each file, while the other bundles join files unchanged.
        AssertBundle(a => { _WebPage.BindAdminJs(a); return ""; }, "x", "application/javascript", f => f + Environment.NewLine);
    }

    [Fact]
    public void XslTransform()
    {
        WebSite.Write("t.xsl", "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"html\"/><xsl:template match=\"/\"><ul><xsl:for-each select=\"items/item\"><li><xsl:value-of select=\".\"/></li></xsl:for-each></ul></xsl:template></xsl:stylesheet>");
        Func<string, string> render = a =>
        {
            System.Web.UI.WebControls.Xml control = new System.Web.UI.WebControls.Xml();
            // TransformFeed applies ~/t.xsl to the XML passed as the argument and reports success,
            // and the control then renders the result.
            bool ok = XmlHelper.TransformFeed(a, control, "~/t.xsl", null);
            StringWriter html = new StringWriter();
            control.RenderControl(new HtmlTextWriter(html));
            return ok + html.ToString();
        };
        // Whitespace is stripped before comparing, so layout whitespace in the html output does
        // not matter.
        Assert.Equal("True<ul><li>a</li><li>b</li></ul>", Regex.Replace(Get(render, "<items><item>a</item><item>b</item></items>").Result, "\\s", ""));
        // Unclosed XML makes TransformFeed return False.
        Assert.StartsWith("False", Get(render, "<items>").Result);
    }
}
