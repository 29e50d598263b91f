/*
 * Checks the page, CSS, SEO, paging, XML, JSON and parameter helpers of _WebPage and XmlHelper,
 * plus SqlDataAccess.SafeString, by calling each one on fixed input and comparing with exact
 * expected output. The assembly attribute turns off parallel test runs, so every test in the
 * assembly runs one at a time.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml;
using _m;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlainJobsTests
{
    [Fact]
    public void PageImageIsRenderedAndScaled()
    {
        // The page has no margin and a pure red background, so every pixel of the rendered page
        // should be red.
        string page = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
        File.WriteAllText(page, "<html><body style='margin:0;background:#ff0000'></body></html>");
        // The page is rendered at 400x300 and must come back as a 100x75 thumbnail, which the size
        // assert checks.
        using (Bitmap thumb = _WebPage.GetPageImage("file://" + page, 400, 300, 100, 75))
        {
            Assert.Equal(new Size(100, 75), thumb.Size);
            // (50, 37) is about the centre of the 100x75 image. The channel tolerances allow for
            // colour blending from scaling.
            Color c = thumb.GetPixel(50, 37);
            Assert.True(c.R > 240 && c.G < 15 && c.B < 15, c.ToString());
        }
    }

    [Fact]
    public void CssClassesAreAddedOnceAndRemoved()
    {
        Panel panel = new Panel();
        _WebPage.AddCssClass(panel, "a");
        _WebPage.AddCssClass(panel, "b");
        // Adding a class that is already present leaves the list "a b" unchanged.
        _WebPage.AddCssClass(panel, "a");
        Assert.Equal("a b", panel.CssClass);
        _WebPage.RemoveCssClass(panel, "a");
        // Removing a class that is not present changes nothing.
        _WebPage.RemoveCssClass(panel, "x");
        Assert.Equal("b", panel.CssClass);
    }

    [Fact]
    public void SeoUrlText()
    {
        // Spaces and hyphens are dropped: "a b-c" gives "abc".
        Assert.Equal("abc", _WebPage.ResolveSeoUrl("a b-c"));
        // The text is lowercased, the space becomes a hyphen and the "!" is dropped.
        Assert.Equal("red-shoes", _WebPage.MakeSeoUrl("Red Shoes!"));
    }

    [Fact]
    public void SeoPagingLinks()
    {
        // A middle page (3 of 5) gets both links, "next" (p_4) before "prev" (p_2).
        Assert.Equal("<link rel=\"next\" href=\"/l/p_4\" ><link rel=\"prev\" href=\"/l/p_2\" >", _WebPage.GetSeoLink("/l", 3, 5));
        // Page 0 is treated like the first page and gets only "next".
        Assert.Equal("<link rel=\"next\" href=\"/l/p_2\" >", _WebPage.GetSeoLink("/l", 0, 5));
        Assert.Equal("<link rel=\"prev\" href=\"/l/p_4\" >", _WebPage.GetSeoLink("/l", 5, 5));
        // With a single page no link is written.
        Assert.Equal("", _WebPage.GetSeoLink("/l", 1, 1));
    }

    [Fact]
    public void PageCountRoundsUpAndIsZeroWithoutItems()
    {
        string items = "<items>" + string.Concat(System.Linq.Enumerable.Repeat("<item/>", 21)) + "</items>";
        // 21 items at 10 per page round up to 3 pages.
        Assert.Equal(3, _WebPage.TotlnNofPages(items, 10));
        Assert.Equal(0, _WebPage.TotlnNofPages("<items></items>", 10));
    }

    [Fact]
    public void LastUpdateIsReadOrEmpty()
    {
        Assert.Equal("Sun, 13 Dec 2026 10:00:00 GMT", _WebPage.XmlLastModified("<items><item/><pageupdatedate>Sun, 13 Dec 2026 10:00:00 GMT</pageupdatedate></items>"));
        // A missing pageupdatedate node gives an empty string, and so does unparsable input.
        Assert.Equal("", _WebPage.XmlLastModified("<items><item/></items>"));
        Assert.Equal("", _WebPage.XmlLastModified("not xml"));
    }

    [Fact]
    public void XmlReading()
    {
        // CDATA keeps the raw "<" of "x<y" inside well-formed XML.
        string xml = "<items><item><a>" + XmlHelper.CDDATA("x<y") + "</a><b>plain</b></item></items>";
        Assert.True(XmlHelper.IsValidXml(xml));
        Assert.False(XmlHelper.IsValidXml("<items>"));
        Assert.Equal("x<y", XmlHelper.SingleNodesValue(xml, "/items/item/a"));
        Assert.Equal("plain", XmlHelper.SingleNodesValue(xml, "/items/item/b"));
        Assert.Equal("not found", XmlHelper.SingleNodesValue(xml, "/items/item/c"));
        // Unparsable XML returns a message that is neither empty nor "not found".
        string parserError = XmlHelper.SingleNodesValue("<items>", "/items");
        Assert.NotEqual("", parserError);
        Assert.NotEqual("not found", parserError);

        XmlNodeList items = XmlHelper.NodeList(xml, "/items/item");
        Assert.Equal(1, items.Count);
        // This overload returns null on unparsable XML rather than throwing.
        Assert.Null(XmlHelper.NodeList("<items>", "/items"));
        // The list overload reads a path relative to the selected item nodes.
        Assert.Equal("x<y", XmlHelper.SingleNodesValue(items, "a"));
        Assert.Equal("not found", XmlHelper.SingleNodesValue(items, "c"));
        Assert.Equal("plain", XmlHelper.SingleNodesValue(items[0]["b"]));
        Assert.Equal("not found", XmlHelper.SingleNodesValue((XmlNode)null));
    }

    [Fact]
    public void TableToXmlAndBack()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("id");
        dt.Columns.Add("name");
        dt.Rows.Add("1", "a&b");
        dt.Rows.Add("2", "c");
        string xml = XmlHelper.GetXMLFromDataTable(dt);
        // Each column becomes a child element with its value wrapped in CDATA, so "a&b" is not
        // entity-escaped.
        Assert.Equal("<items><item><id><![CDATA[1]]></id><name><![CDATA[a&b]]></name></item><item><id><![CDATA[2]]></id><name><![CDATA[c]]></name></item></items>", xml);
        Assert.Equal("<items></items>", XmlHelper.GetXMLFromDataTable(null));

        DataTable back = XmlHelper.GetDataTableFromXml(xml);
        Assert.Equal(2, back.Rows.Count);
        Assert.Equal("a&b", back.Rows[0]["name"]);
        // Unparsable XML gives an empty table instead of an exception.
        Assert.Equal(0, XmlHelper.GetDataTableFromXml("<items>").Rows.Count);
    }

    [Fact]
    public void JsonFromXml()
    {
        // The repeated item elements become a JSON array, the CDATA text is unwrapped and every
        // value is a string, "2" included.
        Assert.Equal("{\"items\":{\"item\":[{\"a\":\"x<y\"},{\"a\":\"2\"}]}}", XmlHelper.GetJsonFromXml("<items><item><a><![CDATA[x<y]]></a></item><item><a>2</a></item></items>"));
        // Unlike the other XML helpers, this one lets the parse error escape.
        Assert.Throws<XmlException>(() => XmlHelper.GetJsonFromXml("not xml"));
    }

    [Fact]
    public void ParameterText()
    {
        // ":" is encoded as "^^^^", and ResolveParam reverses it.
        Assert.Equal("a^^^^b", XmlHelper.MakeParam("a:b"));
        Assert.Equal("a:b", XmlHelper.ResolveParam("a^^^^b"));
        // SafeString doubles straight quotes, turns the typographic apostrophe into two straight
        // quotes, and also resolves "^^^^" back to ":".
        Assert.Equal("it''s ''x'' a:b", new SqlDataAccess().SafeString("it’s 'x' " + XmlHelper.MakeParam("a:b")));
    }
}
