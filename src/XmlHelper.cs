/*
 * Converts between XML text, XML nodes and DataTables. It also drives a pipeline that turns a
 * command name into a stored-procedure call and returns the results as XML or JSON, with an
 * optional file cache. GetXmlFromCacheDb and GetXmlFromDb turn the command and a colon-separated
 * parameter string into a call of usp_<command>, run it through XmlQueryExecutor, and return the
 * <items>/<item> document built there. The cached variant also stores that text under
 * AppSettings._Config.CacheFolder and serves it on later calls. The JSON methods wrap these and
 * pass the XML to References.Json.XmlToJSON, while MakeParam and ResolveParam carry colons inside
 * a value past the parameter split.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Web.UI;
using System.Data;
using System.IO;

namespace _m
{
    public class XmlHelper
    {
        /// <summary>
        /// Wraps a value in a CDATA section; null becomes an empty section. Each ]]&gt; is split
        /// across two sections, because it would otherwise end the section early: a]]&gt;b becomes
        /// &lt;![CDATA[a]]]]&gt;&lt;![CDATA[&gt;b]]&gt;, which reads back as a]]&gt;b.
        /// </summary>
        public static string CDDATA(string value)
        {
            return string.Format("<![CDATA[{0}]]>", (value ?? "").Replace("]]>", "]]]]><![CDATA[>"));
        }
        /// <summary>
        /// Returns true only if the text loads as a whole document; any exception during load, such
        /// as from malformed markup, gives false. The resolver is cleared, so no external resource
        /// is fetched while parsing.
        /// </summary>
        public static bool IsValidXml(string xmldata)
        {
            bool val = false;
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmldata);
                val = true;
            }
            catch
            {
                val = false;
            }
            return val;

        }
        /// <summary>
        /// Returns the content of the first node matching Xpath. If the node's first child is a
        /// CDATA section, the unwrapped InnerText is returned; otherwise InnerXml is returned with
        /// markup kept, so &lt;a&gt;&lt;![CDATA[x&lt;y]]&gt;&lt;/a&gt; gives x&lt;y while
        /// &lt;a&gt;&lt;b/&gt;t&lt;/a&gt; gives &lt;b /&gt;t. A missing node yields the literal
        /// "not found", and a failure yields the exception message; both come back as ordinary
        /// strings, like real content.
        /// </summary>
        public static string SingleNodesValue(string xmldata, string Xpath)
        {
            string strVal = "";
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmldata);
                
                // Xpath is evaluated from the document root; an invalid expression throws, and its
                // message becomes the return value.
                XmlNode node = doc.SelectSingleNode(Xpath);
                if (node != null)
                {
                    // ChildNodes[0] is null for an element with no children, which is not a CDATA
                    // section, so an empty element returns an empty InnerXml.
                    XmlNode c = node.ChildNodes[0];
                    if (c is XmlCDataSection)
                    {
                        strVal = node.InnerText;
                    }
                    else
                    {
                        strVal = node.InnerXml;
                    }
                }
                else
                {
                    strVal = "not found";
                }
            }
            catch (Exception ex)
            {
                strVal = ex.Message;
            }
            return strVal;
        }
        /// <summary>
        /// Looks only in the first node of the list and resolves nodename relative to it. A null or
        /// empty list causes an exception whose message is returned as the value.
        /// </summary>
        public static string SingleNodesValue(XmlNodeList xmlnodelist, string nodename)
        {
            string strVal = "";
            try
            {
                XmlNode node = xmlnodelist[0].SelectSingleNode(nodename);
                if (node != null)
                {
                    XmlNode c = node.ChildNodes[0];
                    if (c is XmlCDataSection)
                    {
                        strVal = node.InnerText;
                    }
                    else
                    {
                        strVal = node.InnerXml;
                    }
                }
                else
                {
                    strVal = "not found";
                }
            }
            catch (Exception ex)
            {
                strVal = ex.Message;
            }
            return strVal;
        }

        /// <summary>
        /// Applies the same CDATA-or-InnerXml rule to a node already found; null gives "not found".
        /// </summary>
        public static string SingleNodesValue(XmlNode node1)
        {
            string strVal = "";
            try
            {
                if (node1 != null)
                {
                    XmlNode c = node1.ChildNodes[0];
                    if (c is XmlCDataSection)
                    {
                        strVal = node1.InnerText;
                    }
                    else
                    {
                        strVal = node1.InnerXml;
                    }
                }
                else
                {
                    strVal = "not found";
                }
            }
            catch (Exception ex)
            {
                strVal = ex.Message;
            }
            return strVal;
        }

        /// <summary>
        /// Returns every node matching Xpath, or null when the text does not parse or the
        /// expression is invalid, so callers must check for null before iterating.
        /// </summary>
        public static XmlNodeList NodeList(string strxmldata, string Xpath)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(strxmldata);
                return doc.SelectNodes(Xpath);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Loads the XML, then sets the Web Forms Xml control's document, XSLT arguments and
        /// transform source to strXSL; no transformation is run in this method. It returns false
        /// when any step throws, such as strXML failing to parse.
        /// </summary>
        public static bool TransformFeed(string strXML, System.Web.UI.WebControls.Xml objXML, string strXSL, System.Xml.Xsl.XsltArgumentList xslArg)
        {
            XmlDocument objLoadXMLDoc = new XmlDocument();
            objLoadXMLDoc.XmlResolver = null;
            try
            {

                objLoadXMLDoc.LoadXml(strXML);
                objXML.Document = objLoadXMLDoc;
                objXML.TransformArgumentList = xslArg;
                objXML.TransformSource = strXSL;
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the same
        /// &lt;items&gt;&lt;item&gt;&lt;Column&gt;…&lt;/Column&gt;&lt;/item&gt;&lt;/items&gt; shape
        /// as XmlQueryExecutor. Column names pass through XmlConvert.EncodeLocalName, so names that
        /// are not valid XML names still form elements: First Name becomes First_x0020_Name. Every
        /// value is CDATA-wrapped, and a null table gives &lt;items&gt;&lt;/items&gt;.
        /// </summary>
        public static string GetXMLFromDataTable(DataTable dt)
        {
            StringBuilder strxml = new StringBuilder();
            strxml.Append("<items>");
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    strxml.Append("<item>");
                    foreach (DataColumn c in dt.Columns)
                    {
                        // DBNull is not null, so database nulls still emit an element;
                        // DBNull.ToString() is empty, which gives an empty CDATA section.
                        if (row[c] != null)
                        {
                            strxml.Append("<" + XmlConvert.EncodeLocalName(c.ColumnName) + ">" + CDDATA(row[c].ToString()) + "</" + XmlConvert.EncodeLocalName(c.ColumnName) + ">");
                        }
                    }
                    strxml.Append("</item>");
                }
            }
            strxml.Append("</items>");
            return strxml.ToString();
        }
        /// <summary>
        /// Reads XML in the shape GetXMLFromDataTable produces back into a table, with DTDs
        /// prohibited and no resolver. The result is the inferred table named item, or null when
        /// the document has no item elements. If reading throws, the empty, detached table created
        /// first is returned instead.
        /// </summary>
        public static DataTable GetDataTableFromXml(string _strxmldata)
        {
            DataTable dt = null;
            try
            {
                dt = new DataTable("item");
                StringReader theReader = new StringReader(_strxmldata);
                DataSet theDataSet = new DataSet("root");
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                // InferSchema creates tables and columns from the elements it finds, and inferred
                // columns are strings, so numeric values come back as text.
                theDataSet.ReadXml(XmlReader.Create(theReader, settings), XmlReadMode.InferSchema);

                // Tables["item"] returns null instead of throwing when no table of that name was
                // inferred.
                dt = theDataSet.Tables["item"];
                return dt;
            }
            catch (Exception)
            {
                return dt;
            }
        }
        /// <summary>
        /// Creates a new XmlQueryExecutor for each call and forwards the key unchanged, so a null
        /// key is turned into Constr1 there; the command methods below call this overload.
        /// </summary>
        public static string GetXMLFromQuery(string strQuery, string constr)
        {
            var objXml = new XmlQueryExecutor();
            return objXml.GetXMLFromQuery(strQuery, constr);
        }
        /// <summary>
        /// Passes null, so XmlQueryExecutor falls back to AppSettings._Config.Constr1.
        /// </summary>
        public static string GetXMLFromQuery(string strQuery)
        {
            var objXml = new XmlQueryExecutor();
            return objXml.GetXMLFromQuery(strQuery, null);
        }
        /// <summary>
        /// Turns a command and a parameter string into a stored-procedure call, then answers from a
        /// cache file or from the database depending on realtime. An empty constr becomes Constr1,
        /// while null passes through and is replaced later by XmlQueryExecutor. Any exception,
        /// including a null parameter or a cache path outside the cache folder, becomes
        /// &lt;error&gt;message&lt;/error&gt; instead of being thrown. The collected log is written
        /// through _Track.DisplayLog under a per-command path on every call.
        /// </summary>
        public static string GetXmlFromCacheDb(string command, string parameter, string realtime, string constr = "")
        {
            StringBuilder log = new StringBuilder(1024);
            StringBuilder strxml = new StringBuilder(1024);
            try
            {
                string strQuery = "";
                string strcmd = command;
                string param = parameter;
                if (constr == "")
                {
                    constr = AppSettings._Config.Constr1;
                }
                _Track.LogS(string.Format("command : {0}", strcmd), log);
                _Track.LogS(string.Format("param : {0}", param), log);
                _Track.LogS(string.Format("realtime : {0}", realtime), log);
                #region process request
                // Only the exact empty string is rejected here; a null command throws at the
                // Replace below and is turned into an error element by the catch block.
                if (strcmd == "")
                {
                    _Track.LogS("Error : Empty Command", log);
                    _Track.DisplayLog("/XML/", log);
                    strxml.Append("<error>invalid command</error>");
                }
                else
                {
                    // Accepts ! as a second separator, so a!b:c splits into three values just like
                    // a:b:c. A value that itself contains a colon has to arrive encoded by
                    // MakeParam.
                    param = param.Replace("!", ":");
                    // Doubling ] keeps the command text inside the [usp_...] identifier brackets;
                    // the escaped form also names the cache subfolder.
                    strcmd = strcmd.Replace("]", "]]");
                    // Splitting an empty string still yields one empty element, which is why an
                    // empty parameter reaches case 1 below.
                    string[] strarr = param.Split(new char[] { ':' });
                    // Lower-casing affects only this comparison; the procedure name is built from
                    // strcmd in its original case.
                    switch (strcmd.ToLower())
                    {
                        // This command calls the procedure by its bare name, with no usp_ prefix
                        // or brackets, and uses only the first value, ignoring any others.
                        case "myfirstcase":
                            strQuery = string.Format("myfirstcase '{0}'", SqlHelper.SafeString(strarr[0]));
                            break;
                        default:
                            {
                                _Track.LogS("Param length:" + strarr.Length, log);
                                // The number of split values decides how many quoted arguments are
                                // emitted, from one to twelve, each passed through
                                // SqlHelper.SafeString: command report with parameter 5:en gives
                                // [usp_report] '5','en'. A list longer than twelve matches no
                                // case, and strQuery stays empty.
                                switch (strarr.Length)
                                {
                                    case 1:
                                        {
                                            // An empty parameter produces a call with no
                                            // arguments, such as [usp_report], not one
                                            // empty-string argument.
                                            if (param == "")
                                            {
                                                strQuery = string.Format("[usp_{0}]", strcmd);
                                            }
                                            else
                                            {
                                                // Uses param instead of strarr[0]; with a single
                                                // element the two are equal.
                                                strQuery = string.Format("[usp_{0}] '{1}'", strcmd, SqlHelper.SafeString(param));
                                            }
                                           
                                        }
                                        break;
                                    case 2:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}'", strcmd, SqlHelper.SafeString(strarr[0]), SqlHelper.SafeString(strarr[1]));
                                        }
                                        break;
                                    case 3:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}'", strcmd, SqlHelper.SafeString(strarr[0]), SqlHelper.SafeString(strarr[1]), SqlHelper.SafeString(strarr[2]));
                                        }
                                        break;
                                    case 4:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}'", strcmd, 
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]));
                                        }
                                        break;
                                    case 5:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]),
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]));
                                        }
                                        break;
                                    case 6:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]));
                                        }
                                        break;
                                    case 7:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]));
                                        }
                                        break;
                                    case 8:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]), 
                                                SqlHelper.SafeString(strarr[7]));
                                        }
                                        break;
                                    case 9:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]), 
                                                SqlHelper.SafeString(strarr[7]), 
                                                SqlHelper.SafeString(strarr[8]));
                                        }
                                        break;
                                    case 10:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]), 
                                                SqlHelper.SafeString(strarr[7]), 
                                                SqlHelper.SafeString(strarr[8]), 
                                                SqlHelper.SafeString(strarr[9]));
                                        }
                                        break;
                                    case 11:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]), 
                                                SqlHelper.SafeString(strarr[7]), 
                                                SqlHelper.SafeString(strarr[8]), 
                                                SqlHelper.SafeString(strarr[9]), 
                                                SqlHelper.SafeString(strarr[10]));
                                        }
                                        break;
                                    case 12:
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}'", strcmd,
                                                SqlHelper.SafeString(strarr[0]), 
                                                SqlHelper.SafeString(strarr[1]), 
                                                SqlHelper.SafeString(strarr[2]), 
                                                SqlHelper.SafeString(strarr[3]), 
                                                SqlHelper.SafeString(strarr[4]), 
                                                SqlHelper.SafeString(strarr[5]), 
                                                SqlHelper.SafeString(strarr[6]), 
                                                SqlHelper.SafeString(strarr[7]), 
                                                SqlHelper.SafeString(strarr[8]), 
                                                SqlHelper.SafeString(strarr[9]), 
                                                SqlHelper.SafeString(strarr[10]), 
                                                SqlHelper.SafeString(strarr[11]));
                                        }
                                        break;
                                }

                            }
                            break; //default    
                    }
                    _Track.LogS("Command Excuted with Query :", log);
                    _Track.LogS("=================================", log);
                    _Track.LogS(strQuery, log);
                    _Track.LogS("=================================", log);
                    // The file path is CacheFolder\<escaped command>\<FileHelper.ValidFileName of
                    // the parameter>.xml, built from the parameter as passed in, before ! was
                    // replaced.
                    var cachefilename = AppSettings._Config.CacheFolder + "\\" + strcmd + "\\" + FileHelper.ValidFileName(parameter) + ".xml";
                    _Track.LogS(string.Format("Xml file name is : {0}", cachefilename), log);
                    // Rejects a name whose full path resolves outside the cache folder; the thrown
                    // exception reaches the caller as <error>invalid command</error> through the
                    // catch block.
                    if (!IsInsideFolder(cachefilename, AppSettings._Config.CacheFolder))
                    {
                        throw new InvalidOperationException("invalid command");
                    }
                    string response = "";
                    // With realtime y, the cached file is deleted first, so the existence check
                    // below fails, the database is queried and the file is written again.
                    if (realtime == "y")
                    {
                        _Track.LogS(string.Format("REquest for fresh data: REALTIME={0}", realtime), log);
                        if (File.Exists(cachefilename))
                        {
                            File.Delete(cachefilename);
                            _Track.LogS("Existing File Deleted", log);
                        }
                    }
                    // The cache is read only when realtime is exactly empty. Any other value, such
                    // as n, skips the cache, queries the database and overwrites the file without
                    // deleting it first.
                    if (File.Exists(cachefilename) && realtime == "")
                    {
                        _Track.LogS("Fetching data from cache", log);
                        _Track.LogS("=====================================================", log);

                        using (StreamReader streamReader = new StreamReader(cachefilename))
                        {
                            response = streamReader.ReadToEnd();
                        }
                        var cacheFile = new FileInfo(cachefilename);
                        // The file holds the response without a date. On each read, the file's
                        // last write time in RFC 1123 form is inserted just before </items>, and a
                        // response without </items> passes through unchanged.
                        response = response.Replace("</items>", "<pageupdatedate>" + cacheFile.LastWriteTimeUtc.ToString("R") + "</pageupdatedate></items>");

                        _Track.LogS(response, log);
                        _Track.LogS("=====================================================", log);
                    }
                    else
                    {
                        _Track.LogS("Geting response from db", log);
                        _Track.LogS("=====================================================", log);
                        // Whatever text XmlQueryExecutor returns is what gets written to the cache
                        // file below.
                        response = XmlHelper.GetXMLFromQuery(strQuery, constr);
                        _Track.LogS(response, log);
                        _Track.LogS("=====================================================", log);
                        _Track.LogS("Directory:" + FileHelper.DirectoryFromFile(cachefilename), log);
                        // The command subfolder may not exist yet for a first request, so it is
                        // created before the file is written.
                        if (!Directory.Exists(FileHelper.DirectoryFromFile(cachefilename)))
                        {
                            Directory.CreateDirectory(FileHelper.DirectoryFromFile(cachefilename));
                        }
                        // File.CreateText truncates any existing file, so the stored copy is the
                        // latest query result, saved before the date element is added.
                        using (StreamWriter writer = File.CreateText(cachefilename))
                        {
                            writer.Write(response);
                        }
                        // A fresh result gets the current UTC time, not a file time.
                        response = response.Replace("</items>", "<pageupdatedate>" + DateTime.UtcNow.ToString("R") + "</pageupdatedate></items>");
                        _Track.LogS(string.Format("'{0}' file Created", cachefilename), log);
                    }
                    strxml.Append(response);
                }
                #endregion
            }
            catch (Exception ex)
            {
                strxml.Append("<error>" + ex.Message + "</error>");
            }
            // The log is written on every path, including the empty-command path, which has
            // already written it once under /XML/.
            _Track.DisplayLog("/Api-XML/" + command + "/", log);
            return strxml.ToString();

        }

        /// <summary>
        /// Appending a separator before GetFullPath means the prefix test requires a whole folder
        /// name, so a sibling folder whose name merely starts with the cache folder's name does not
        /// pass. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string basePath = Path.GetFullPath(folder + "\\");
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Calls GetXmlFromCacheDb with the caller's realtime value. When _Strings.MakeEmptyXml
        /// reduces that result to an empty string, it repeats the call with realtime y, which
        /// deletes the cache file and queries the database again. At most two calls are made.
        /// </summary>
        public static string GetXmlFromCacheDubleDb(string command, string parameter, string realtime, string constr = "")
        {
            string _strxml = GetXmlFromCacheDb(command, parameter, realtime, constr);

            if (_Strings.MakeEmptyXml(_strxml) == "")
            {
                _strxml = GetXmlFromCacheDb(command, parameter, "y", constr);
            }
           return _strxml;
        }
        /// <summary>
        /// Builds the procedure call the same way as GetXmlFromCacheDb, but always queries the
        /// database; the cache file name is only logged, never read or written. There is no
        /// try/catch, so a null command or parameter throws to the caller, and the result carries
        /// no pageupdatedate element.
        /// </summary>
        public static string GetXmlFromDb(string command, string parameter, string constr = "")
        {
            StringBuilder log = new StringBuilder(1024);
            StringBuilder strxml = new StringBuilder(1024);
            string strQuery = "";
            string strcmd = command;
            string param = parameter;
            if (constr == "")
            {
                constr = AppSettings._Config.Constr1;
            }
            _Track.LogS(string.Format("command : {0}", strcmd), log);
            _Track.LogS(string.Format("param : {0}", param), log);
            #region process request
            if (strcmd == "")
            {
                _Track.LogS("Error : Empty Command", log);
                _Track.DisplayLog("/XML/", log);
                strxml.Append("<error>invalid command</error>");
            }
            else
            {
                param = param.Replace("!", ":");
                strcmd = strcmd.Replace("]", "]]");
                // Uses the same ! substitution and colon split as the cached method, so both
                // methods build identical procedure calls for the same input.
                string[] strarr = param.Split(new char[] { ':' });
                switch (strcmd.ToLower())
                {
                    case "myfirstcase":
                        strQuery = string.Format("myfirstcase '{0}'", SqlHelper.SafeString(strarr[0]));
                        break;
                    default:
                        {
                            _Track.LogS("Param length:" + strarr.Length, log);
                            switch (strarr.Length)
                            {
                                case 1:
                                    {
                                        if (param == "")
                                        {
                                            strQuery = string.Format("[usp_{0}]", strcmd);
                                        }
                                        else
                                        {
                                            strQuery = string.Format("[usp_{0}] '{1}'", strcmd, SqlHelper.SafeString(param));
                                        }

                                    }
                                    break;
                                case 2:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}'", strcmd, SqlHelper.SafeString(strarr[0]), SqlHelper.SafeString(strarr[1]));
                                    }
                                    break;
                                case 3:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}'", strcmd, SqlHelper.SafeString(strarr[0]), SqlHelper.SafeString(strarr[1]), SqlHelper.SafeString(strarr[2]));
                                    }
                                    break;
                                case 4:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]));
                                    }
                                    break;
                                case 5:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]));
                                    }
                                    break;
                                case 6:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]));
                                    }
                                    break;
                                case 7:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]));
                                    }
                                    break;
                                case 8:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]),
                                            SqlHelper.SafeString(strarr[7]));
                                    }
                                    break;
                                case 9:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]),
                                            SqlHelper.SafeString(strarr[7]),
                                            SqlHelper.SafeString(strarr[8]));
                                    }
                                    break;
                                case 10:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]),
                                            SqlHelper.SafeString(strarr[7]),
                                            SqlHelper.SafeString(strarr[8]),
                                            SqlHelper.SafeString(strarr[9]));
                                    }
                                    break;
                                case 11:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]),
                                            SqlHelper.SafeString(strarr[7]),
                                            SqlHelper.SafeString(strarr[8]),
                                            SqlHelper.SafeString(strarr[9]),
                                            SqlHelper.SafeString(strarr[10]));
                                    }
                                    break;
                                case 12:
                                    {
                                        strQuery = string.Format("[usp_{0}] '{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}','{10}','{11}','{12}'", strcmd,
                                            SqlHelper.SafeString(strarr[0]),
                                            SqlHelper.SafeString(strarr[1]),
                                            SqlHelper.SafeString(strarr[2]),
                                            SqlHelper.SafeString(strarr[3]),
                                            SqlHelper.SafeString(strarr[4]),
                                            SqlHelper.SafeString(strarr[5]),
                                            SqlHelper.SafeString(strarr[6]),
                                            SqlHelper.SafeString(strarr[7]),
                                            SqlHelper.SafeString(strarr[8]),
                                            SqlHelper.SafeString(strarr[9]),
                                            SqlHelper.SafeString(strarr[10]),
                                            SqlHelper.SafeString(strarr[11]));
                                    }
                                    break;
                            }

                        }
                        break; //default    
                }
                _Track.LogS("Command Excuted with Query :", log);
                _Track.LogS("=================================", log);
                _Track.LogS(strQuery, log);
                _Track.LogS("=================================", log);
                var cachefilename = AppSettings._Config.CacheFolder + "\\" + strcmd + "\\" + FileHelper.ValidFileName(parameter) + ".xml";
                _Track.LogS(string.Format("Xml file name is : {0}", cachefilename), log);
                string response = "";
                _Track.LogS("Geting response from db", log);
                _Track.LogS("=====================================================", log);
                response = XmlHelper.GetXMLFromQuery(strQuery, constr);
                _Track.LogS(response, log);
                _Track.LogS("=====================================================", log);
                strxml.Append(response);
            }
            #endregion
            // The log goes to one fixed path here, not to a per-command path.
            _Track.DisplayLog(@"\Api-XML", log);
            return strxml.ToString();

        }

        /// <summary>
        /// Returns JSON for the cached pipeline. It goes through GetXmlFromCacheDubleDb, so an
        /// empty first result is fetched again from the database before References.Json.XmlToJSON
        /// converts it.
        /// </summary>
        public static string GetJsonFromCacheDb(string command, string parameter, string realtime, string constr = "")
        {
            StringBuilder strJson = new StringBuilder(1024);
            string _strxml = GetXmlFromCacheDubleDb(command, parameter, realtime, constr);
            strJson.Append(References.Json.XmlToJSON(_strxml));

            return strJson.ToString();
        }

        /// <summary>
        /// JSON form of GetXmlFromDb; exceptions from that method are not caught here either.
        /// </summary>
        public static string GetJsonFromDb(string command, string parameter, string constr = "")
        {
            StringBuilder strJson = new StringBuilder(1024);
            string _strxml = GetXmlFromDb(command, parameter, constr);
            strJson.Append(References.Json.XmlToJSON(_strxml));

            return strJson.ToString();
        }

        /// <summary>
        /// Converts any XML text with the same converter the two methods above use.
        /// </summary>
        public static string GetJsonFromXml(string xml)
        {
            StringBuilder strJson = new StringBuilder(1024);
            
            strJson.Append(References.Json.XmlToJSON(xml));

            return strJson.ToString();
        }
        /// <summary>
        /// Encodes each colon as ^^^^, so a value containing colons survives the split on ':' in
        /// the command methods: 10:30 becomes 10^^^^30 and stays one value. A ! inside a value is
        /// still turned into a colon there and splits the value.
        /// </summary>
        public static string MakeParam(string strString)
        {
            strString = strString.Replace(":", "^^^^");           
            return strString;
        }
        /// <summary>
        /// Reverses MakeParam by turning every ^^^^ back into a colon, whether or not MakeParam
        /// produced it.
        /// </summary>
        public static string ResolveParam(string strString)
        {
            strString = strString.Replace("^^^^", ":");

            return strString;
        }
    }


    
}
