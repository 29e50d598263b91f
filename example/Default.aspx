<%@ Page Language="C#" %>
<%@ Import Namespace="_m" %>
<%@ Import Namespace="System.Xml" %>
<script runat="server">
    protected string Rows = "";
    protected string Links = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        // the stored procedure usp_products, through the file cache
        string xml = XmlHelper.GetXmlFromCacheDb("products", "", "");
        int pages = _WebPage.TotlnNofPages(xml, 2);
        int page = 0;
        int.TryParse(Request.QueryString["p"], out page);
        Links = _WebPage.GetSeoLink("/products", page, pages);
        XmlNodeList items = XmlHelper.NodeList(xml, "/items/item");
        if (items == null)
        {
            Rows = "<li>" + Server.HtmlEncode(xml) + "</li>";
            return;
        }
        foreach (XmlNode item in items)
        {
            string name = XmlHelper.SingleNodesValue(item["name"]);
            Rows += "<li><a href=\"/products/" + _WebPage.MakeSeoUrl(name) + "\">" + Server.HtmlEncode(name) + "</a> "
                + XmlHelper.SingleNodesValue(item["price"]) + "</li>";
        }
        Rows += "<li>updated " + _WebPage.XmlLastModified(xml) + "</li>";
    }
</script>
<!DOCTYPE html>
<html>
<head>
<%= _WebPage.GetSeoContent("home", "Shoes", "shoes", "all our shoes") %>
<%= Links %>
</head>
<body>
<h1>Products</h1>
<ul><%= Rows %></ul>
</body>
</html>
