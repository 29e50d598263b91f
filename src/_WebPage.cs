/*
 * Static helpers for an ASP.NET Web Forms site, and most of them work through HttpContext.Current,
 * so they need a live request. They fetch remote text and images over HTTP, send HTML mail using
 * SMTP settings from AppSettings._Config, and build SEO strings, link tags and head tags. They
 * also set redirect and status responses and bundle CSS or JavaScript files into one
 * gzip-compressed, publicly cached response. Several methods report failure as a string prefixed
 * "error:" or "failed:", or as null, rather than by throwing. The bundling methods write the
 * compressed body first and then set the content type and caching headers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Web;
using System.Net.Mail;
using System.Linq;
using System.Xml.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

// this class was kind of reusable class, currently sitll using some of them for meta.
namespace _m
{
    public class _WebPage
    {

        // get data from a post url source
        public static string GetData(string url)
        {
            // Each of the two branches assigns this, so the method always returns either the
            // response body or an error string.
            string _Result;
            try
            {
                // The handler is set (not added) on every call, so the global callback list holds
                // one handler. It affects all requests in the process.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(customCertificateValidation);
                // A URL whose scheme does not give an HttpWebRequest makes this cast throw, and
                // the catch turns that into an "error:" string.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.AllowWriteStreamBuffering = true;
                // The timeout is in milliseconds, so 25000 is 25 seconds for the whole request.
                webRequest.Timeout = 25000;
                using (WebResponse response = webRequest.GetResponse())
                {
                    // The body is read as text by a StreamReader with its default encoding
                    // detection; the charset in the response headers is not consulted.
                    string result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    response.Close();
                    _Result = result;
                }
            }
            catch (Exception ex)
            {
                // Callers can tell failure from content only by this "error:" prefix, since no
                // exception leaves the method.
                _Result = "error:" + ex.Message;
            }
            return _Result;
        }

        /// <summary>
        /// Accepts a server certificate only when no policy error was reported, so a name mismatch,
        /// a missing certificate or a broken chain each makes the request fail.
        /// </summary>
        private static bool customCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        // request client cert for sitemanager and admin
        public static X509Certificate2 RequestCert()
        {
            // Null is the result when the client sent no certificate or when reading or parsing it
            // throws.
            X509Certificate2 _cert = null;
            try
            {
                // The raw certificate bytes must be non-empty before they are parsed.
                if (HttpContext.Current.Request.ClientCertificate != null && HttpContext.Current.Request.ClientCertificate.Certificate.Length > 0)
                {
                    // A parse failure lands in the empty catch below and leaves the result null.
                    _cert = new X509Certificate2(HttpContext.Current.Request.ClientCertificate.Certificate);
                }
            }
            catch (Exception)
            {

            }
            return _cert;
        }

        // get remote image
        public static System.Drawing.Image DownloadImageFromUrl(string imageUrl)
        {
            System.Drawing.Image image = null;
            try
            {
                // Any failure, including a body that cannot be decoded as an image, returns null
                // instead of throwing.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(imageUrl);
                webRequest.AllowWriteStreamBuffering = true;
                // 30000 milliseconds gives image downloads 30 seconds, five more than GetData.
                webRequest.Timeout = 30000;
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    // The image reads its stream for as long as it lives, so it gets a copy in
                    // memory that stays open; the response itself is closed.
                    MemoryStream stream = new MemoryStream();
                    webResponse.GetResponseStream().CopyTo(stream);
                    image = System.Drawing.Image.FromStream(stream);
                    webResponse.Close();
                }
            }
            catch (Exception)
            {
                return null;
            }
            return image;
        }


        /// <summary>
        /// Passes "" for localhost, so mail goes through the configured remote SMTP server.
        /// </summary>
        public static string SendMessage(string sToEmail, string sFromEmail, string sSubject, string sMailContent, string responsemessage)
        {
            return SendMessage(sToEmail, sFromEmail, sSubject, sMailContent, responsemessage, "");
        }

        // system email need to be authenticated, so function need a localhost flag for localhost test
        public static string SendMessage(string sToEmail, string sFromEmail, string sSubject, string sMailContent, string responsemessage, string localhost = "")
        {
            string _msg = "";

            // add copyemail to Bcc;
            String sBCC = AppSettings._Config.EmailAddressForCopyMail.Trim();

            try
            {
                MailMessage Msg = new MailMessage();

                // Sender e-mail address.
                Msg.From = new MailAddress(sFromEmail);

                // Recipient e-mail address.
                foreach (string sToAdd in sToEmail.Replace(",", ";").Split(';'))
                {
                    if (sToAdd.Trim() != "") Msg.To.Add(sToAdd.Trim());
                }


                if (sBCC != "") Msg.Bcc.Add(sBCC);

                // The body is sent as HTML, so callers pass markup and plain-text line breaks will
                // not show.
                Msg.IsBodyHtml = true;

                Msg.Priority = MailPriority.Normal;

                Msg.Subject = Convert.ToString(sSubject);
                Msg.Body = sMailContent;

                // Any isbeta value other than "false", compared without case, appends the
                // disclaimer. That includes "", "true" and "no".
                if (AppSettings._Config.isbeta.ToLower() != "false")
                {
                    Msg.Body += "<br/><br/><br/><br/><br/><span style='font-size: 11px;font-weight: normal;'>\r\nDisclaimer: Privileged/Confidential information may be contained in this message and may be subject to legal privilege. This is a demo email and anyone can't use is as proof of any real products/certificates/services. Access to this e-mail by anyone other than the intended is unauthorized. If you are not the intended recipient (or responsible for delivery of the message to such person), you may not use, copy, distribute or deliver to anyone this message (or any part of its contents ) or take any action in reliance on it. In such case, you should destroy this message, and notify us immediately. If you have received this email in error, please notify us immediately by e-mail or telephone and delete the e-mail from any computer. If you or your employer does not consent to internet e-mail messages of this kind, please notify us immediately. All reasonable precautions have been taken to ensure no viruses are present in this e-mail. As our company cannot accept responsibility for any loss or damage arising from the use of this e-mail or attachments we recommend that you subject these to your virus checking procedures prior to use. The views, opinions, conclusions and other informations expressed in this electronic mail are not given or endorsed by the company unless otherwise indicated by an authorized representative independent of this message.\r\n</span>";
                }


                // The host starts as localhost, and the port and other settings stay as the
                // SmtpClient constructor set them; the block below overrides them for the remote
                // path.
                SmtpClient SmtpMail = new SmtpClient();
                SmtpMail.Host = "localhost";

                //set smtp server from site for none localhost
                if (localhost != "localhost")
                {
                    // The Sender header is added only on the remote path and sits beside the From
                    // address supplied by the caller.
                    Msg.Headers.Add("Sender", "no-reply@mailer.example");
                    SmtpMail.Host = AppSettings._Config.SysEmailHost;
                    // A malformed port or SSL value throws here. The catch reports it as "failed:"
                    // and nothing is sent.
                    SmtpMail.Port = Convert.ToInt32(AppSettings._Config.SysEmailPort);
                    SmtpMail.EnableSsl = bool.Parse(AppSettings._Config.SysEmailEnableSSL);
                    SmtpMail.DeliveryMethod = SmtpDeliveryMethod.Network;
                    SmtpMail.UseDefaultCredentials = false;
                    // The password is kept encrypted in configuration and is decrypted through
                    // _Security.Decrypt on each send.
                    SmtpMail.Credentials = new System.Net.NetworkCredential(AppSettings._Config.SysEmailUser, _Security.Decrypt(AppSettings._Config.SysEmailPassword));
                    // 30 seconds on the remote path; the local path keeps SmtpClient's default
                    // timeout.
                    SmtpMail.Timeout = 30000;
                }



                // Send is synchronous, so the request waits until the server accepts or rejects
                // the message.
                SmtpMail.Send(Msg);


                _msg = responsemessage;
            }
            catch (Exception ex)
            {
                _msg = "failed:" + ex.Message;
            }

            return _msg;
        }

        /// <summary>
        /// Passes "" for localhost, so attachments go out through the configured remote SMTP
        /// server.
        /// </summary>
        public static string SendMailAttachMent(string sToEmail, string sFromEmail, string sSubject, string sMessageContent, string[] attachfiles, string responsemessage)
        {
            return SendMailAttachMent(sToEmail, sFromEmail, sSubject, sMessageContent, attachfiles, responsemessage, "");
        }

        /// <summary>
        /// Works like SendMessage with attached files added. Recipients are split on ';' only,
        /// commas are not treated as separators, and no Sender header is added.
        /// </summary>
        public static string SendMailAttachMent(string sToEmail, string sFromEmail, string sSubject, string sMessageContent, string[] attachfiles, string responsemessage, string localhost = "")
        {
            string _msg = "";
            // add copyemail to Bcc;
            String sBCC = AppSettings._Config.EmailAddressForCopyMail.Trim();

            try
            {
                // Disposing the message also disposes its attachments and so closes the
                // FileStreams opened below, including when an exception leaves the block.
                using (MailMessage Msg = new MailMessage())
                {
                    Msg.From = new MailAddress(sFromEmail);

                    // Recipient e-mail address.
                    foreach (string sToAdd in sToEmail.Split(';'))
                    {
                        if (sToAdd.Trim() != "") Msg.To.Add(sToAdd.Trim());
                    }

                    if (sBCC != "") Msg.Bcc.Add(sBCC);

                    //add attachments
                    foreach (string _attach in attachfiles)
                    {
                        if (_attach != "")
                        {
                            FileStream _Fs = new FileStream(_attach, FileMode.Open, FileAccess.Read);
                            // Only the file name is used as the attachment name, so the server's
                            // directory path does not appear in the mail.
                            Msg.Attachments.Add(new Attachment(_Fs, Path.GetFileName(_attach)));
                        }
                    }

                    Msg.IsBodyHtml = true;

                    Msg.Priority = MailPriority.Normal;

                    Msg.Subject = Convert.ToString(sSubject);
                    Msg.Body = sMessageContent;

                    // Same rule as in SendMessage: anything but "false" adds the demo disclaimer.
                    if (AppSettings._Config.isbeta.ToLower() != "false")
                    {
                        Msg.Body += "<br/><br/><br/><br/><br/><span style='font-size: 11px;font-weight: normal;'>\r\nDisclaimer: Privileged/Confidential information may be contained in this message and may be subject to legal privilege. This is a demo email and anyone can't use is as proof of any real products/certificates/services. Access to this e-mail by anyone other than the intended is unauthorized. If you are not the intended recipient (or responsible for delivery of the message to such person), you may not use, copy, distribute or deliver to anyone this message (or any part of its contents ) or take any action in reliance on it. In such case, you should destroy this message, and notify us immediately. If you have received this email in error, please notify us immediately by e-mail or telephone and delete the e-mail from any computer. If you or your employer does not consent to internet e-mail messages of this kind, please notify us immediately. All reasonable precautions have been taken to ensure no viruses are present in this e-mail. As our company cannot accept responsibility for any loss or damage arising from the use of this e-mail or attachments we recommend that you subject these to your virus checking procedures prior to use. The views, opinions, conclusions and other informations expressed in this electronic mail are not given or endorsed by the company unless otherwise indicated by an authorized representative independent of this message.\r\n</span>";
                    }

                    SmtpClient SmtpMail = new SmtpClient();
                    SmtpMail.Host = "localhost";

                    //set smtp server from site for none localhost
                    if (localhost != "localhost")
                    {
                        SmtpMail.Host = AppSettings._Config.SysEmailHost;
                        SmtpMail.Port = Convert.ToInt32(AppSettings._Config.SysEmailPort);
                        SmtpMail.EnableSsl = bool.Parse(AppSettings._Config.SysEmailEnableSSL);
                        SmtpMail.DeliveryMethod = SmtpDeliveryMethod.Network;
                        SmtpMail.UseDefaultCredentials = false;
                        SmtpMail.Credentials = new System.Net.NetworkCredential(AppSettings._Config.SysEmailUser, _Security.Decrypt(AppSettings._Config.SysEmailPassword));
                        SmtpMail.Timeout = 30000;
                    }

                    SmtpMail.Send(Msg);
                    _msg = responsemessage;
                }
            }
            catch (Exception ex)
            {
                _msg = "failed:" + ex.Message;
            }

            return _msg;
        }

        // get webpage image
        public static System.Drawing.Bitmap GetPageImage(string fullurl, int pagewidth, int pageheigth, int imgwidth, int imgheight)
        {
            // The four sizes are passed through unchanged; every step of rendering the page
            // happens in the generator.
            return WebsiteThumbnail.WebsiteThumbnailImageGenerator.GetWebSiteThumbnail(fullurl, pagewidth, pageheigth, imgwidth, imgheight);
        }

        // a useful function to Add CssClass
        public static void AddCssClass(WebControl control, string cssClass)
        {
            // Splits on spaces and drops empty entries, then appends the class only if it is
            // absent. For example "btn  big" plus "big" becomes "btn big", with the double space
            // collapsed.
            List<string> cssClasses;
            if (!string.IsNullOrEmpty(control.CssClass))
            {
                cssClasses = control.CssClass.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (!cssClasses.Contains(cssClass))
                {
                    cssClasses.Add(cssClass);
                }
            }
            else
            {
                cssClasses = new List<string> { cssClass };
            }
            control.CssClass = string.Join(" ", cssClasses.ToArray());
        }

        // a useful function to remove CssClass
        public static void RemoveCssClass(WebControl control, string cssClass)
        {
            // List.Remove drops only the first match, so removing "a" from "a b a" leaves "b a".
            // Classes added through AddCssClass are never duplicated.
            List<string> cssClasses = new List<string>();
            if (!string.IsNullOrEmpty(control.CssClass))
            {
                cssClasses = control.CssClass.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            cssClasses.Remove(cssClass);
            control.CssClass = string.Join(" ", cssClasses.ToArray());
        }

        /// <summary>
        /// Strips every character that is not an ASCII letter or digit, spaces and hyphens
        /// included, and keeps the case: "Red Shoes-2" gives "RedShoes2".
        /// </summary>
        public static string ResolveSeoUrl(string url)
        {
            Regex regex = new Regex("[^a-zA-Z0-9]+", RegexOptions.Compiled);
            return regex.Replace(url, string.Empty);
        }

        public static string MakeSeoUrl(string url)
        {
            // Everything but letters, digits and spaces is stripped, then each run of spaces
            // becomes one hyphen, so "Red Shoes!" gives "red-shoes".
            return Regex.Replace(new Regex("[^a-zA-Z0-9 ]+", RegexOptions.Compiled).Replace(url, string.Empty), " +", "-").ToLower();
        }



        //page Link render for seo
        public static string GetSeoLink(string orgUrl, int cur_pageno, int totalpages)
        {
            // Page 0 is treated as page 1, so an unset page number still gets a rel="next" link
            // when there is more than one page.
            if (cur_pageno == 0)
            {
                cur_pageno = 1;
            }
            StringBuilder seoLink = new StringBuilder();
            try
            {
                // A middle page links both ways. With orgUrl "/list", page 3 of 5 gives next
                // "/list/p_4" and prev "/list/p_2".
                if ((cur_pageno < totalpages) && (cur_pageno > 1))
                {
                    seoLink.Append(string.Format("<link rel=\"next\" href=\"{0}\" >", orgUrl + @"/p_" + (cur_pageno + 1).ToString()));
                    seoLink.Append(string.Format("<link rel=\"prev\" href=\"{0}\" >", orgUrl + @"/p_" + (cur_pageno - 1).ToString()));
                }
                // The last page gets only a prev link.
                if ((cur_pageno == totalpages) && (cur_pageno > 1))
                {
                    seoLink.Append(string.Format("<link rel=\"prev\" href=\"{0}\" >", orgUrl + @"/p_" + (cur_pageno - 1).ToString()));
                }
                // The first page gets only a next link. With one page or none, and for page
                // numbers below 1 or above totalpages, no branch matches and the result is "".
                if ((cur_pageno == 1) && (cur_pageno < totalpages))
                {
                    seoLink.Append(string.Format("<link rel=\"next\" href=\"{0}\" >", orgUrl + @"/p_" + (cur_pageno + 1).ToString()));
                }
            }
            catch (Exception)
            {
            }
            return seoLink.ToString();
        }


        /// <summary>
        /// Counts the item children of a root element named items and divides them into pages.
        /// </summary>
        public static int TotlnNofPages(string xmldata, int resultperpage)
        {
            int _pages = 0;
            try
            {
                // If the root is not named items, Element returns null and the next call throws,
                // which the catch reports as 0 pages.
                int itemslen = (from node in XDocument.Parse(xmldata).Element("items").Elements("item")
                                select node).Count();
                if (itemslen > 0)
                {
                    // Decimal ceiling division: 23 items at 10 per page gives 2.3, which rounds up
                    // to 3. A resultperpage of 0 throws a division error, which is caught.
                    _pages = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(itemslen) / resultperpage));
                }
                else
                {
                    _pages = 0;
                }
            }
            catch (Exception ex)
            {
                // The exception message is written straight into the page output before 0 is
                // returned.
                HttpContext.Current.Response.Write(ex.Message);
                _pages = 0;
            }
            return _pages;
        }

        //for admin / agent / affiliate
        public static void NotForUser()
        {
            // A 404 is set for user and agent roles and for missing sessions, and the response is
            // ended (Response.End throws ThreadAbortException), so the page does not render.
            if (HttpContext.Current.Session["atype"] != null)
            {
                // The comparison is exact, so any other atype value lets the page continue.
                if ((HttpContext.Current.Session["atype"].ToString() == "user") || (HttpContext.Current.Session["atype"].ToString() == "agent"))
                {
                    HttpContext.Current.Response.StatusCode = 404;
                    HttpContext.Current.Response.End();
                }
            }
            else
            {
                HttpContext.Current.Response.StatusCode = 404;
                HttpContext.Current.Response.End();
            }
        }

        public static void Minify()
        {
            // The current filter is passed to the new WhitespaceFilter, so any filter already
            // installed is kept as its inner stream.
            HttpContext.Current.Response.Filter = new _MinifyHTML.WhitespaceFilter(HttpContext.Current.Response.Filter);
        }


        public static string cssFile()
        {
            // Browsers reported as "IE" get the -i bundle and all others get -c. The AppVersion
            // suffix gives each release a new URL, which matters because BindCSS marks the
            // response cacheable for a year.
            string _cssfile = "";
            string _browser = HttpContext.Current.Request.Browser.Browser;
            if (_browser == "IE")
            {
                // There is no leading slash, so the browser resolves this path against the current
                // page's URL.
                _cssfile = @"csspack/web-i_v=" + AppSettings._Config.AppVersion;
            }
            else
            {
                _cssfile = @"csspack/web-c_v=" + AppSettings._Config.AppVersion;
            }
            return _cssfile;
        }

        public static string jsFile()
        {
            // Chooses between the same two variants as cssFile, but for the script bundle.
            string _jsfile = "";
            string _browser = HttpContext.Current.Request.Browser.Browser;
            if (_browser == "IE")
            {
                _jsfile = @"jspack/web-i_v=" + AppSettings._Config.AppVersion;
            }
            else
            {
                _jsfile = @"jspack/web-c_v=" + AppSettings._Config.AppVersion;
            }
            return _jsfile;
        }



        public static string cssAdminFile()
        {
            // The leading slash makes the admin paths root-relative, unlike cssFile and jsFile.
            string _cssfile = "";
            string _browser = HttpContext.Current.Request.Browser.Browser;
            if (_browser == "IE")
            {
                _cssfile = @"/csspack/aweb-i_v=" + AppSettings._Config.AppVersion;
            }
            else
            {
                _cssfile = @"/csspack/aweb-c_v=" + AppSettings._Config.AppVersion;
            }
            return _cssfile;
        }

        public static string jsAdminFile()
        {
            // Same IE test and version suffix as cssAdminFile, but for the admin script bundle.
            string _jsfile = "";
            string _browser = HttpContext.Current.Request.Browser.Browser;
            if (_browser == "IE")
            {
                _jsfile = @"/jspack/aweb-i_v=" + AppSettings._Config.AppVersion;
            }
            else
            {
                _jsfile = @"/jspack/aweb-c_v=" + AppSettings._Config.AppVersion;
            }
            return _jsfile;
        }

        // for webservices only
        public static string GetSeoContent(string pagekey, string vartitle, string varkeywords, string vardescription)
        {
            // Builds the title, keywords and description tags for pagekey from seo.xml, which is
            // read from disk on every call.
            StringBuilder HTML = new StringBuilder();

            try
            {
                string seoxml = File.ReadAllText(HttpContext.Current.Server.MapPath("~/app_data/config/seo.xml"));

                System.Xml.XmlNodeList nodeList;
                // Apostrophes are removed so the key cannot close the quoted XPath literal, and a
                // null key is treated as "".
                nodeList = XmlHelper.NodeList(seoxml, "/items/item[@page='" + (pagekey ?? "").Replace("'", "") + "']");

                if (nodeList == null || nodeList.Count == 0)
                {
                    // This literal text is the whole result when no item matches the key.
                    HTML.Append("empty list");
                }
                else
                {
                    // If several items share the page key, each one appends its three tags in
                    // turn, with no newline between one description and the next title.
                    foreach (System.Xml.XmlNode xNode in nodeList)
                    {
                        string _title = "";
                        string _keywords = "";
                        string _description = "";

                        // Each item needs title, keywords and description elements with at least
                        // one child; otherwise this throws and the message becomes the output.
                        // Text is used only when that first child is a CDATA section, and is left
                        // empty otherwise.
                        System.Xml.XmlNode Node_title = xNode["title"].ChildNodes[0];
                        if (Node_title is System.Xml.XmlCDataSection)
                        {
                            _title = Node_title.Value;
                        }

                        System.Xml.XmlNode Node_keywords = xNode["keywords"].ChildNodes[0];

                        if (Node_keywords is System.Xml.XmlCDataSection)
                        {
                            _keywords = Node_keywords.Value;
                        }

                        System.Xml.XmlNode Node_description = xNode["description"].ChildNodes[0];

                        if (Node_description is System.Xml.XmlCDataSection)
                        {
                            _description = Node_description.Value;
                        }

                        // Formatting happens twice: the stored text goes into the tag, then {0}
                        // inside it is replaced. A stored title "{0} - Shop" with vartitle "Shoes"
                        // gives "<title>Shoes - Shop</title>", and a stray brace in stored text
                        // makes the outer Format throw.
                        HTML.Append(String.Format((String.Format("<title>{0}</title>", _title)), vartitle));
                        // _Strings.NL separates the tags; no separator follows the description.
                        HTML.Append(_Strings.NL());
                        HTML.Append(String.Format((String.Format("<meta name=\"keywords\" content=\"{0}\"/>", _keywords)), varkeywords));
                        HTML.Append(_Strings.NL());
                        HTML.Append(String.Format((String.Format("<meta name=\"description\" content=\"{0}\"/>", _description)), vardescription));
                    }
                }
            }
            catch (Exception ex)
            {
                HTML.Append(ex.Message);
            }

            return HTML.ToString();
        }

        //check mobile client
        public static bool IsMobileDevice()
        {
            string _userAgent = HttpContext.Current.Request.UserAgent ?? "";
            // A substring match on the user agent, or the browser capabilities flag, marks the
            // client as mobile. A missing user agent is taken as empty.
            if ((_userAgent.Contains("BlackBerry")) || (_userAgent.Contains("iPhone")) || (_userAgent.Contains("Android")) || (_userAgent.Contains("Nokia")) || (HttpContext.Current.Request.Browser.IsMobileDevice))
            {
                // Any one of the four substrings, matched case-sensitively, is enough; iPad, for
                // example, is caught only if the capabilities flag is set.
                return true;
            }
            return false;
        }

        // 301 Moved Permanently
        public static void MovedPermanently(string newurl)
        {
            // Setting Status sets both the code and its description text.
            HttpContext.Current.Response.Status = "301 Moved Permanently";
            HttpContext.Current.Response.AddHeader("Location", newurl);
            // Response.End throws ThreadAbortException, so nothing after a call to
            // MovedPermanently runs.
            HttpContext.Current.Response.End();
        }

        // 304 not modified
        public static void NotModified()
        {
            // The response is not ended here, so the caller must stop writing a body itself. The
            // expiry is 30 days from server local time.
            HttpContext.Current.Response.Cache.SetExpires(DateTime.Now.AddDays(30));
            HttpContext.Current.Response.StatusCode = 304;
            HttpContext.Current.Response.StatusDescription = "Not Modified";
        }

        public static string ProccessUrl(string url)
        {
            // The origin is built with an explicit port, so only URLs that carry the port
            // literally have it removed.
            Uri current_url = HttpContext.Current.Request.Url;
            string _domainurl =
                     current_url.Scheme
                    + Uri.SchemeDelimiter
                    + current_url.Host
                    + ":"
                    + current_url.Port;
            return url.Replace("/404.aspx?404;", "").Replace(_domainurl, "");
        }

        public static bool IsNotAppFile(string[] Escapes, string url)
        {
            bool _isnotappfile = false;
            // Prefixes are compared without case and the first match returns true; an empty
            // Escapes array gives false, and an empty prefix matches every URL.
            foreach (string escape in Escapes)
            {
                if (url.ToLower().StartsWith(escape.ToLower()))
                {
                    return true;
                }
            }
            return _isnotappfile;
        }

        // embedd image URL generating data URI scheme:http://en.wikipedia.org/wiki/Data_URI_scheme
        public static string GetDataImageUrl(string imgFile, bool fullpath)
        {
            // The MIME subtype comes from the file extension, so "logo.png" gives
            // "data:image/png;base64,". With fullpath false the path is mapped through
            // Server.MapPath first.
            if (fullpath)
            {
                // The whole file is read into memory, and base64 makes the text about a third
                // larger than the file.
                return "data:image/" + Path.GetExtension(imgFile).Replace(".", "") + ";base64," + Convert.ToBase64String(File.ReadAllBytes(imgFile));
            }
            return "data:image/" + Path.GetExtension(imgFile).Replace(".", "") + ";base64," + Convert.ToBase64String(File.ReadAllBytes(HttpContext.Current.Server.MapPath(imgFile)));
        }

        //convert a image to data: embedd image URL
        public static string GetDataImageUrl(System.Drawing.Image img)
        {
            // The output is always PNG, whatever format the image was loaded from.
            MemoryStream ms = new MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
        }

        //replace all the url(file.ext) to embedded logo
        public static string GetDataImageCss(string _strfiledata)
        {
            // Only the exact text "background:url(" matches. A space after the colon, or a
            // background-image property, leaves that url() unchanged.
            MatchCollection matches = Regex.Matches(_strfiledata, @"background:url\((.*?)\)");
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                // The inner value is lowercased and has its quotes removed, then is resolved
                // through Server.MapPath relative to the current request; a missing image throws.
                string p_img = match.Groups[1].Value.ToLower().Replace("\"", "").Replace("'", "");//extract the inner value
                // A plain string Replace of the captured text swaps every copy in the file. For
                // example url('img/a.png') becomes url(data:image/png;base64,...) without quotes.
                _strfiledata = _strfiledata.Replace(match.Groups[1].Value, GetDataImageUrl(p_img, false));
            }
            return _strfiledata;
        }

        //get css file by useragent
        public static void BindCSS(string _useragent, bool minify)
        {
            // With an empty _useragent the list stays empty. The unminified path then sends an
            // empty body, and minify=true throws at cssFiles[0].
            List<string> cssFiles = new List<string>();

            switch (_useragent)
            {
                case "":
                    //compatible mode ie7,firefox,chrome
                    break;
                default:
                    if (minify)
                    {
                        cssFiles.Add("~/css/allinone.css");
                    }
                    else
                    {
                        cssFiles.Add("~/css/web.css");
                        cssFiles.Add("~/css/ui/jquery.ui.theme-minifyforweb.css");
                        cssFiles.Add("~/css/model-box.css");
                    }

                    break;
            }

            StringBuilder stbOut = new StringBuilder();


            //combine the files
            if (!minify)
            {
                // "i" keeps url() references as they are, and every other non-empty value inlines
                // images through GetDataImageCss.
                if (_useragent == "i")
                {
                    foreach (string file in cssFiles)
                    {
                        string allCss = File.ReadAllText(HttpContext.Current.Server.MapPath(file));
                        // Only Environment.NewLine and tabs are stripped, so a lone "\n" stays in
                        // the output; the admin bundle strips it as well.
                        allCss = allCss.Replace(Environment.NewLine, "").Replace("\t", "");
                        stbOut.Append(allCss);
                    }
                }
                else
                {
                    foreach (string file in cssFiles)
                    {
                        string allCss = File.ReadAllText(HttpContext.Current.Server.MapPath(file));
                        allCss = _WebPage.GetDataImageCss(allCss); //ie 7 not supported !important url, need reverted it back.
                        allCss = allCss.Replace(Environment.NewLine, "").Replace("\t", "");
                        stbOut.Append(allCss);
                    }
                }
            }
            else
            {
                // The minified bundle is sent as it is, with no image inlining or whitespace
                // stripping.
                stbOut.Append(File.ReadAllText(HttpContext.Current.Server.MapPath(cssFiles[0])));
            }
            //work out the byte[]
            byte[] byteOut = Encoding.UTF8.GetBytes(stbOut.ToString());
            // write using a gzip stream
            GZipStream gzipWriter = new GZipStream(HttpContext.Current.Response.OutputStream, System.IO.Compression.CompressionMode.Compress);
            // The body is compressed whatever the request's Accept-Encoding says.
            gzipWriter.Write(byteOut, 0, byteOut.Length);
            // Close writes the gzip trailer, and without it the body would be cut short. With no
            // leaveOpen argument it also closes the response output stream.
            gzipWriter.Close();

            HttpContext.Current.Response.ContentType = "text/css";
            // This header tells the browser to decompress the body that was written above.
            HttpContext.Current.Response.AppendHeader("Content-Encoding", "gzip");
            DateTime expiryDate = DateTime.Now.AddYears(1);
            // Expires and max-age both point about one year ahead, so clients keep the bundle
            // until the linking URL changes.
            HttpContext.Current.Response.Cache.SetExpires(expiryDate);
            HttpContext.Current.Response.Cache.SetMaxAge(expiryDate - DateTime.Now);
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            // LastUpdatedOn is parsed with the current culture; an unparsable value throws after
            // the body has already been written.
            HttpContext.Current.Response.Cache.SetLastModified(DateTime.Parse(AppSettings._Config.LastUpdatedOn));
        }


        /// <summary>
        /// Same pipeline as BindCSS with a fixed file list and no minify option. Files are joined
        /// in list order, so a later file's rules override an earlier file's rules of equal
        /// specificity.
        /// </summary>
        public static void BindAdminCSS(string _useragent)
        {
            List<string> cssFiles = new List<string>();

            switch (_useragent)
            {
                case "":
                    //compatible mode ie7,firefox,chrome
                    break;
                default:
                    cssFiles.Add("~/css/ui/jquery-ui-1.7.1.custom.css");
                    cssFiles.Add("~/css/model-box.css");
                    cssFiles.Add("~/css/tab/tab.css");
                    cssFiles.Add("~/css/admin/common.css");
                    cssFiles.Add("~/css/admin/manage.css");

                    //tooltips
                    cssFiles.Add("~/css/tooltip/tip-yellow/tip-yellow.css");
                    cssFiles.Add("~/css/tooltip/tip-violet/tip-violet.css");
                    cssFiles.Add("~/css/tooltip/tip-darkgray/tip-darkgray.css");
                    cssFiles.Add("~/css/tooltip/tip-skyblue/tip-skyblue.css");
                    cssFiles.Add("~/css/tooltip/tip-yellowsimple/tip-yellowsimple.css");
                    cssFiles.Add("~/css/tooltip/tip-twitter/tip-twitter.css");
                    cssFiles.Add("~/css/tooltip/tip-green/tip-green.css");

                    // for upload-crop
                    cssFiles.Add("~/css/imgcrop/jquery.Jcrop.css");
                    cssFiles.Add("~/css/imgcrop/jquery.Jcrop.min.css");
                    cssFiles.Add("~/css/fileupload.css");
                    break;
            }

            //combine css files into one big file
            StringBuilder stbOut = new StringBuilder();

            // As in BindCSS, "i" keeps url() references and every other non-empty value inlines
            // images.
            if (_useragent == "i")
            {
                foreach (string file in cssFiles)
                {
                    string allCss = File.ReadAllText(HttpContext.Current.Server.MapPath(file));
                    // Lone "\n" characters are removed here as well as "\r\n" and tabs.
                    allCss = allCss.Replace(Environment.NewLine, "").Replace("\t", "").Replace("\n", "");
                    stbOut.Append(allCss);
                }
            }
            else
            {
                foreach (string file in cssFiles)
                {
                    string allCss = File.ReadAllText(HttpContext.Current.Server.MapPath(file));
                    allCss = _WebPage.GetDataImageCss(allCss); //ie 7 not supported !important url, need reverted it back.
                    allCss = allCss.Replace(Environment.NewLine, "").Replace("\t", "").Replace("\n", "");
                    stbOut.Append(allCss);
                }
            }
            //work out the byte[]
            byte[] byteOut = Encoding.UTF8.GetBytes(stbOut.ToString());
            // write using a gzip stream
            GZipStream gzipWriter = new GZipStream(HttpContext.Current.Response.OutputStream, System.IO.Compression.CompressionMode.Compress);
            gzipWriter.Write(byteOut, 0, byteOut.Length);
            gzipWriter.Close();

            HttpContext.Current.Response.ContentType = "text/css";
            HttpContext.Current.Response.AppendHeader("Content-Encoding", "gzip");
            DateTime expiryDate = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cache.SetExpires(expiryDate);
            HttpContext.Current.Response.Cache.SetMaxAge(expiryDate - DateTime.Now);
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            HttpContext.Current.Response.Cache.SetLastModified(DateTime.Parse(AppSettings._Config.LastUpdatedOn));
        }

        //get Js files by client useragent
        public static void BindJs(string _useragent, bool minify)
        {
            // An empty _useragent sends an empty body even when minify is true, because the loop
            // below never indexes the list.
            List<string> jsFiles = new List<string>();
            switch (_useragent)
            {
                case "":
                    //compatible mode ie7,firefox,chrome
                    break;
                default:
                    if (minify)
                    {
                        jsFiles.Add("~/js/allinone.js");
                    }
                    else
                    {
                        // The list order is the load order in the combined script, so libraries
                        // come before the scripts that use them.
                        jsFiles.Add("~/js/jquery/jquery-1.10.2.min.js");
                        jsFiles.Add("~/js/jquery/jquery-1.7.1.js");
                        jsFiles.Add("~/js/tab/jquery.easytabs.min.js");
                        jsFiles.Add("~/Js/ui/jquery-ui-1.10.3.custom.min.js");
                        jsFiles.Add("~/js/web.js");
                        jsFiles.Add("~/Js/seeMore/seemore.min.js");
                        jsFiles.Add("~/js/slider/jshashtable-2.1_src.js");
                        jsFiles.Add("~/js/slider/jquery.numberformatter-1.2.3.js");
                        jsFiles.Add("~/js/slider/tmpl.js");
                        jsFiles.Add("~/js/slider/draggable-0.1.js");
                        jsFiles.Add("~/js/slider/jquery.slider.js");
                        jsFiles.Add("~/js/slider/jquery.dependClass-0.1.js");
                    }
                    break;

            }

            //combine Js files into one big file
            StringBuilder stbOut = new StringBuilder();


            foreach (string file in jsFiles)
            {
                // Files are joined with no separator, so a file that ends without a newline runs
                // straight into the first line of the next file.
                string allJs = File.ReadAllText(HttpContext.Current.Server.MapPath(file));
                stbOut.Append(allJs);
            }

            //work out the byte[]
            byte[] byteOut = Encoding.UTF8.GetBytes(stbOut.ToString());
            // write using a gzip stream
            GZipStream gzipWriter = new GZipStream(HttpContext.Current.Response.OutputStream, System.IO.Compression.CompressionMode.Compress);
            gzipWriter.Write(byteOut, 0, byteOut.Length);
            gzipWriter.Close();

            HttpContext.Current.Response.ContentType = "application/javascript";
            HttpContext.Current.Response.AppendHeader("Content-Encoding", "gzip");
            DateTime expiryDate = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cache.SetExpires(expiryDate);
            HttpContext.Current.Response.Cache.SetMaxAge(expiryDate - DateTime.Now);
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            // Caching is the same as for the CSS bundles: public, a one-year lifetime, and
            // Last-Modified taken from configuration.
            HttpContext.Current.Response.Cache.SetLastModified(DateTime.Parse(AppSettings._Config.LastUpdatedOn));
        }

        public static void BindAdminJs(string _useragent)
        {
            // Uses a fixed admin file list and the same gzip and caching steps as BindJs.
            List<string> jsFiles = new List<string>();
            switch (_useragent)
            {
                case "":
                    //compatible mode ie7,firefox,chrome
                    break;
                default:
                    jsFiles.Add("~/js/jquery/jquery-1.10.2.min.js");
                    jsFiles.Add("~/js/jquery/jquery-1.7.1.js");
                    jsFiles.Add("~/js/dosubmit.js");
                    jsFiles.Add("~/js/list.js");
                    jsFiles.Add("~/js/modelbox/model.js");

                    jsFiles.Add("~/Js/ui/jquery-ui-1.10.3.custom.min.js");
                    jsFiles.Add("~/Js/datetime/daterangepicker.jQuery.js");
                    jsFiles.Add("~/js/tab/jquery.easytabs.min.js");
                    jsFiles.Add("~/Js/admin/common.js");
                    jsFiles.Add("~/Js/admin/manage.js");
                    jsFiles.Add("~/Js/tooltip/jquery.poshytip.js");
                    jsFiles.Add("~/js/tab/jquery.smooth_tabs.js");

                    jsFiles.Add("~/js/imgcrop/jquery.color.js");
                    jsFiles.Add("~/js/imgcrop/jquery.Jcrop.js");
                    jsFiles.Add("~/js/imgcrop/jquery.Jcrop.min.js");
                    break;

            }

            //combine Js files into one big file
            StringBuilder stbOut = new StringBuilder();


            foreach (string file in jsFiles)
            {
                // A newline follows each file, so a trailing line comment cannot absorb the first
                // line of the next file.
                string allJs = File.ReadAllText(HttpContext.Current.Server.MapPath(file)) + Environment.NewLine;
                stbOut.Append(allJs);
            }

            //work out the byte[]
            byte[] byteOut = Encoding.UTF8.GetBytes(stbOut.ToString());
            // write using a gzip stream
            GZipStream gzipWriter = new GZipStream(HttpContext.Current.Response.OutputStream, System.IO.Compression.CompressionMode.Compress);
            gzipWriter.Write(byteOut, 0, byteOut.Length);
            gzipWriter.Close();

            HttpContext.Current.Response.ContentType = "application/javascript";
            HttpContext.Current.Response.AppendHeader("Content-Encoding", "gzip");
            DateTime expiryDate = DateTime.Now.AddYears(1);
            HttpContext.Current.Response.Cache.SetExpires(expiryDate);
            HttpContext.Current.Response.Cache.SetMaxAge(expiryDate - DateTime.Now);
            HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.Public);
            HttpContext.Current.Response.Cache.SetLastModified(DateTime.Parse(AppSettings._Config.LastUpdatedOn));
        }

        // this method i only for web services page update record
        public static string XmlLastModified(string xmldata)
        {
            // Returns the pageupdatedate text under the items root, or "" for empty input or any
            // error.
            string _lastupdated = "";
            try
            {
                if (xmldata != "")
                {
                    // A missing element, a different root, or null input throws here and leaves
                    // the result "".
                    _lastupdated = XDocument.Parse(xmldata).Element("items").Element("pageupdatedate").Value;
                }
            }
            catch (Exception)
            {
            }
            return _lastupdated;
        }
    }
}
