/*
 * Tests the SQL data layer and XmlHelper against a shared database in which table t holds the rows
 * (1, a) and (2, b). Each test calls the real helpers and compares their text output, so all tests
 * share the same database and the cache folder named by _Config. The commands all, one, echo and
 * cached are reached by name through GetXmlFromDb and the cache variants. Failures are checked
 * both in the strings the helpers return and in the messages they write to Trace.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using _m;
using _m.AppSettings;
using Xunit;

/// <summary>
/// IClassFixture makes xUnit build one SqlServerFixture for every test in this class and pass it to
/// the constructor.
/// </summary>
public class SqlJobsTests : IClassFixture<SqlServerFixture>
{
    /// <summary>
    /// Points at port 1 on the loopback address with a three-second connect timeout, so opening a
    /// connection fails quickly and the offline branch is reached.
    /// </summary>
    const string Offline = "Data Source=127.0.0.1,1;User ID=sa;Password=x;Connect Timeout=3";
    /// <summary>
    /// Expected XML for table t: each row becomes an item element, and each column value is wrapped
    /// in CDATA under an element named after its column.
    /// </summary>
    const string Rows = "<items><item><id><![CDATA[1]]></id><name><![CDATA[a]]></name></item><item><id><![CDATA[2]]></id><name><![CDATA[b]]></name></item></items>";

    public SqlJobsTests(SqlServerFixture server)
    {
    }

    [Fact]
    public void DataAccess()
    {
        SqlDataAccess data = new SqlDataAccess();
        // The two rows a and b are expected back joined as ab, not only the first value.
        Assert.Equal("ab", data.GetQuerFirstRCVal("SELECT name FROM t ORDER BY id"));
        // Returns the affected row count: zero for the table definition, two for the two-row
        // insert below.
        Assert.Equal(0, data.ExecuteCommand("CREATE TABLE u (x TEXT)"));
        Assert.Equal(2, data.ExecuteCommand("INSERT INTO u VALUES ('1'), ('2')"));
        Assert.Equal(2, data.GetDataTableByQuery("SELECT * FROM u").Rows.Count);
        // Two statements in one batch give one table each, and the second keeps both x columns
        // even though they share a name.
        DataSet two = data.GetDataSetByQuery("SELECT id FROM t; SELECT x, x FROM u");
        Assert.Equal(2, two.Tables.Count);
        Assert.Equal(2, two.Tables[1].Columns.Count);
        // The connection comes back already open; the using block disposes it.
        using (var con = data.GetSQLConnection(_Config.Constr1))
        {
            Assert.Equal(ConnectionState.Open, con.State);
        }
        Assert.NotNull(data.GetSQLBulkCopyConnection());
        Assert.NotNull(data.GetSQLBulkCopyConnection(_Config.Constr1));
    }

    [Fact]
    public void QueryToXml()
    {
        Assert.Equal(Rows, XmlHelper.GetXMLFromQuery("SELECT id, name FROM t ORDER BY id"));
        Assert.Equal(Rows, XmlHelper.GetXMLFromQuery("SELECT id, name FROM t ORDER BY id", _Config.Constr1));
        Assert.Equal(Rows, new XmlQueryExecutor().GetXMLFromQuery("SELECT id, name FROM t ORDER BY id"));
    }

    [Fact]
    public void ProcedureXml()
    {
        Assert.Equal(Rows, XmlHelper.GetXmlFromDb("all", ""));
        // SingleNodesValue gives the text of the node the XPath selects, here the name for id 1.
        Assert.Equal("a", XmlHelper.SingleNodesValue(XmlHelper.GetXmlFromDb("one", "1"), "/items/item/name"));
        // Arguments are joined by colons. MakeParam wraps the first value so that its own colon
        // and quotes stay inside it, and the appended :b becomes a second value. The typographic
        // apostrophe comes back as a plain one.
        string xml = XmlHelper.GetXmlFromDb("echo", XmlHelper.MakeParam("x'y’z:w") + ":b");
        Assert.Equal("x'y'z:w", XmlHelper.SingleNodesValue(xml, "/items/item/a"));
        Assert.Equal("b", XmlHelper.SingleNodesValue(xml, "/items/item/b"));
    }

    [Fact]
    public void CachedProcedureXml()
    {
        string folder = _Config.CacheFolder;
        // Deletes the parent of the cache folder so that no file from an earlier run answers the
        // first call.
        if (Directory.Exists(Path.GetDirectoryName(folder))) Directory.Delete(Path.GetDirectoryName(folder), true);
        SqlDataAccess data = new SqlDataAccess();
        data.ExecuteCommand("INSERT INTO c VALUES ('k', 'old')");

        // With the third argument empty, the first call reads the database and writes
        // cached/k.xml. The result carries a pageupdatedate element after the rows.
        string first = XmlHelper.GetXmlFromCacheDb("cached", "k", "");
        Assert.StartsWith("<items><item><v><![CDATA[old]]></v></item><pageupdatedate>", first);
        Assert.True(File.Exists(folder + "/cached/k.xml"));
        data.ExecuteCommand("UPDATE c SET v = 'new' WHERE p = 'k'");
        // After the update, an empty third argument still serves the old cached file, while y
        // forces a fresh read.
        Assert.Contains("old", XmlHelper.GetXmlFromCacheDb("cached", "k", ""));
        Assert.Contains("new", XmlHelper.GetXmlFromCacheDb("cached", "k", "y"));

        // The value holds a newline and the CDATA end marker. The loop checks that it survives
        // both the fresh read and the second, cached read.
        data.ExecuteCommand("INSERT INTO c VALUES ('n', 'x' || char(10) || ']]>y')");
        foreach (string xml in new[] { XmlHelper.GetXmlFromCacheDb("cached", "n", ""), XmlHelper.GetXmlFromCacheDb("cached", "n", "") })
        {
            Assert.Equal("x\n]]>y", XmlHelper.SingleNodesValue(xml, "/items/item/v"));
        }
        // A column alias containing a space must still give well-formed XML.
        Assert.True(XmlHelper.IsValidXml(XmlHelper.GetXMLFromQuery("SELECT 1 AS [a b]")));

        // A key with no rows is still cached, as an empty items element.
        XmlHelper.GetXmlFromCacheDb("cached", "e", "");
        Assert.Equal("<items></items>", File.ReadAllText(folder + "/cached/e.xml"));
        data.ExecuteCommand("INSERT INTO c VALUES ('e', 'now')");
        // GetXmlFromCacheDubleDb must return the row added after the empty file was cached.
        Assert.Contains("now", XmlHelper.GetXmlFromCacheDubleDb("cached", "e", ""));

        // A command name that climbs directories is refused with an error, and nothing is written
        // under /tmp/x.
        Assert.Equal("<error>invalid command</error>", XmlHelper.GetXmlFromCacheDb("..\\..\\x", "k", ""));
        Assert.False(File.Exists("/tmp/x/k.xml"));
    }

    [Fact]
    public void Json()
    {
        // Each row becomes a JSON object whose values are strings, so id 1 is quoted.
        Assert.Contains("{\"id\":\"1\",\"name\":\"a\"}", XmlHelper.GetJsonFromDb("all", ""));
        Assert.Contains("{\"id\":\"2\",\"name\":\"b\"}", XmlHelper.GetJsonFromCacheDb("all", "", ""));
    }

    [Fact]
    public void ErrorPaths()
    {
        SqlDataAccess data = new SqlDataAccess();
        // A failed query returns failed:Unknown error: followed by the database's own message,
        // here no such table.
        Assert.StartsWith("failed:Unknown error:", data.GetQuerFirstRCVal("SELECT * FROM nope"));
        Assert.Contains("no such table", data.GetQuerFirstRCVal("SELECT * FROM nope"));
        Assert.StartsWith("<error>", XmlHelper.GetXMLFromQuery("SELECT * FROM nope"));
        // A failing command gives zero and a failing query gives an empty table; neither throws.
        Assert.Equal(0, data.ExecuteCommand("DELETE FROM nope"));
        Assert.Equal(0, data.GetDataTableByQuery("SELECT * FROM nope").Rows.Count);

        StringWriter trace = new StringWriter();
        // The listener captures Trace output so that the messages behind the offline and
        // empty-command cases can be checked.
        Trace.Listeners.Add(new TextWriterTraceListener(trace));
        Assert.Equal("System offline!", data.GetQuerFirstRCVal("SELECT 1", Offline));
        Assert.Equal("System offline!", XmlHelper.GetXMLFromQuery("SELECT 1", Offline));
        // An empty command name is answered with the invalid command error and traced as Empty
        // Command.
        Assert.Equal("<error>invalid command</error>", XmlHelper.GetXmlFromDb("", ""));
        // Flush pushes any output the listener still holds into the writer before the writer is
        // read.
        Trace.Flush();
        Assert.Contains("SQL server connection is Close.", trace.ToString());
        Assert.Contains("Error : Empty Command", trace.ToString());
    }
}
