/*
 * Holds two groups of tests. XsltTests renders macros through the shared site's RenderXslt
 * endpoint. One macro is the site's example stylesheet over a basket the test fills. The other is
 * a stylesheet the test writes into the site's xslt folder, which creates, deletes and reads
 * orders and statuses through the order extension object. HelperTests needs no site. A local
 * HttpListener echo endpoint answers with what it received, so the HTTP helpers' verbs, content
 * types and cookies can be checked. The data-reader, Val and IsNumeric helpers run on in-memory
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using belvoVel;
using belvoVel.Services;
using TelleNo.Services.Fulfillment;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Order and stock data for page stylesheets: XSLT macros rendered by the Umbraco stand-in with the
    /// extension objects of site/config/xsltExtensions.config.
    /// </summary>
    [Collection("site")]
    public class XsltTests
    {
        static string Render(string name, string parameters)
        {
            // The stylesheet name and the parameter string go into the query, so parameters must
            // already be in name=value&... form.
            var response = Site.NewVisitor().Send(HttpMethod.Get, "umbraco/backoffice/UmbracoApi/Macro/RenderXslt?name=" + name + "&" + parameters);
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }

        [Fact]
        public void ExampleStylesheetShowsAnOrderWithLinesNotesStatusesStockAndTaxRate()
        {
            var visitor = Site.NewVisitor();
            // Adding two MUG01 gives the new visitor a basket, and the stylesheet is asked to show
            // that basket's number and id.
            var order = visitor.AddLine("MUG01", 2);
            int orderId = (int)order["OrderID"];
            visitor.Post("api/orderwebservice/AddNewOrderNote", new { orderID = orderId, note = "Gift wrap please", selected = false });

            // productId and country feed the stock and tax-rate lines. The asserted values are
            // what the site's data holds for product 1130 and GB.
            string html = Render("TelleNoOrder", "orderId=" + orderId + "&productId=1130&country=GB");
            Assert.Contains("<h2>Order " + order["OrderNumber"] + " (Basket)</h2>", html);
            Assert.Contains("<td>Mug</td>", html);
            Assert.Contains("<td>MUG01</td>", html);
            Assert.Contains("<li>Gift wrap please</li>", html);
            // The stylesheet lists order statuses other than the basket's own status.
            Assert.Contains("<li>Awaiting Payment</li>", html);
            Assert.Contains("<li>Cancelled</li>", html);
            Assert.Contains("Stock of product 1130: inventory record 0", html);
            Assert.Contains("Tax rate for GB: 0.2", html);
        }

        [Fact]
        public void StylesheetWritersCreateAndDeleteOrdersAndAStatusAndReadersFindAMembersOrders()
        {
            // A GUID in the name keeps the stylesheet file unique, and the finally block deletes
            // the file even when an assertion fails.
            string name = "writers-" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(Site.Root, "site", "xslt", name + ".xslt");
            // Makes two orders and a status and prints their numbers and name. It then deletes the
            // status by id, the first order by GUID and the second by id, and counts what is left.
            // Finally it reads a member's current order and order lists through the member key
            // held in jane.
            File.WriteAllText(file, @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:o='urn:TelleNoOrders' exclude-result-prefixes='o'>
  <xsl:template match='/'>
    <xsl:variable name='jane' select=""'6f1c2a9e-1d2b-4c55-9d4e-2b7a0f3c8e11'"" />
    <xsl:variable name='order' select=""o:CreateOrder('XSLT-1', '2024-05-01T10:00:00', 1, 'Basket', 'xslt', 'x@example.com', 'X', 'Y', '0', 1, 3.95, 0, 0, 0, '', 0, '', -1, -1, '127.0.0.1', '', 1, '', '', '2024-05-01T10:00:00', 'xslt', '2024-05-01T10:00:00', 'xslt')/OrderId"" />
    <xsl:variable name='second' select=""o:CreateOrder('XSLT-2', '2024-05-01T10:00:00', 1, 'Basket', 'xslt', 'x@example.com', 'X', 'Y', '0', 1, 3.95, 0, 0, 0, '', 0, '', -1, -1, '127.0.0.1', '', 1, '', '', '2024-05-01T10:00:00', 'xslt', '2024-05-01T10:00:00', 'xslt')/OrderId"" />
    <xsl:variable name='status' select=""o:AddOrderStatus(99, 'On hold', '2024-05-01T10:00:00', 'xslt', '2024-05-01T10:00:00', 'xslt')/OrderStatus"" />
    <made><xsl:value-of select='$order/OrderNumber' />|<xsl:value-of select='$second/OrderNumber' />|<xsl:value-of select='$status/Name' /></made>
    <xsl:value-of select='o:DeleteOrderStatus(number($status/OrderStatusID))' />
    <xsl:value-of select='o:DeleteOrderByGuid(string($order/OrderGUID))' />
    <xsl:value-of select='o:DeleteOrder(number($second/OrderID))' />
    <after><xsl:value-of select='count(o:GetOrder(number($order/OrderID))/Order/*)' />|<xsl:value-of select='count(o:GetOrder(number($second/OrderID))/Order/*)' />|<xsl:value-of select='count(o:GetAllOrderStatus()/*/OrderStatus[Name=""On hold""])' /></after>
    <jane><xsl:value-of select=""o:GetCurrentCustomerOrderByGuid($jane)/Order/UserName"" />|<xsl:value-of select=""count(o:GetCustomerOrdersByGuid($jane)/*/Order[UserName='jane@example.com'])"" />|<xsl:value-of select=""count(o:GetCustomerOrdersByGuid($jane, 'Basket')/*/Order[UserName!='jane@example.com'])"" /></jane>
  </xsl:template>
</xsl:stylesheet>");
            try
            {
                // Render always adds a parameter string, so x=1 gives the query a parameter the
                // stylesheet does not read.
                string result = Render(name, "x=1");
                Assert.Contains("<made>XSLT-1|XSLT-2|On hold</made>", result);
                // Deleted orders are gone: reading one gives an empty Order element.
                Assert.Contains("<after>0|0|0</after>", result);
                // By the member's key (site/App_Data/umbraco-content.json), Jane's basket and orders, not the visitor's.
                Assert.Contains("<jane>jane@example.com|1|0</jane>", result);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// belvoVel's and TelleNo's public helpers that the shop's code offers its callers, against an echo
    /// endpoint of the test's own or in-memory data.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Answers each request with its method, content type, cookies and body, one a line, and sets
        /// the cookie seen=yes; the answer is gzip-compressed when the request accepts gzip.
        /// </summary>
        static string Echo(int requests, Action<string> call)
        {
            // Binding to port 0 gets a free port from the system. Its number is kept for the
            // HttpListener prefix once the probe is stopped.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves exactly the given number of requests on a background task while call runs
                // on this thread. If fewer requests arrive within 30 seconds, the wait returns
                // false and the test fails.
                var serve = Task.Run(() =>
                {
                    for (int i = 0; i < requests; i++)
                    {
                        var context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // The cookie is set on every answer, so callers that reuse a cookie jar
                        // send seen=yes from their second request on.
                        context.Response.AppendCookie(new Cookie("seen", "yes", "/"));
                        bool gzip = (context.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip");
                        if (gzip)
                            context.Response.AddHeader("Content-Encoding", "gzip");
                        // Disposing the writer flushes the gzip stream and closes the response.
                        // The four parts come out in order: method, content type, Cookie header
                        // and body.
                        using (var writer = new StreamWriter(gzip ? new GZipStream(context.Response.OutputStream, CompressionMode.Compress) : context.Response.OutputStream))
                            writer.Write(context.Request.HttpMethod + "\n" + context.Request.ContentType + "\n" + context.Request.Headers["Cookie"] + "\n" + body);
                    }
                });
                call(url);
                Assert.True(serve.Wait(TimeSpan.FromSeconds(30)));
            }
            return url;
        }

        /// <summary>
        /// Public settable Name and Count let the helpers serialize an Item and let FromDataReader
        /// fill one by column name.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void HttpRequestHelperSendsEachVerbWithJsonXmlAndCookies()
        {
            // One jar is shared by all five calls, so only the first GET goes out without the seen
            // cookie.
            var jar = new CookieContainer();
            var item = new Item { Name = "mug", Count = 2 };
            var answers = new List<string>();
            Echo(5, url =>
            {
                answers.Add(Text(HttpRequestHelper.Get(url, "items", jar)));
                // With true the helper sends JSON, which carries a $type entry naming the type.
                // Without it the helper sends XML, whose elements the test expects as Count and
                // then Name.
                answers.Add(Text(HttpRequestHelper.Post(url, "items", item, true, jar)));
                answers.Add(Text(HttpRequestHelper.Post(url, "items", item, jar)));
                answers.Add(Text(HttpRequestHelper.Put(url, "items/1", item, true, jar)));
                answers.Add(Text(HttpRequestHelper.Delete(url, "items/1", jar)));
            });
            Assert.StartsWith("GET\n", answers[0]);
            Assert.StartsWith("POST\napplication/json; charset=utf-8\nseen=yes\n{\"$type\":\"TelleNo.Tests.HelperTests+Item, TelleNo.Tests", answers[1]);
            Assert.Contains("\"Name\":\"mug\",\"Count\":2}", answers[1]);
            Assert.StartsWith("POST\napplication/xml; charset=utf-8\nseen=yes\n", answers[2]);
            Assert.Contains("<Count>2</Count><Name>mug</Name>", answers[2]);
            Assert.StartsWith("PUT\napplication/json", answers[3]);
            // DELETE sends no body, so the content-type line of the echo is empty.
            Assert.StartsWith("DELETE\n\nseen=yes", answers[4]);
        }

        [Fact]
        public void HttpRequestHandlerPostsAForm()
        {
            string answer = null;
            // The answer is the echo text. Its cookie line is empty because this request carries
            // no cookies.
            Echo(1, url => answer = new HttpRequestHandler(url + "form").POST("a=1&b=two"));
            Assert.Equal("POST\napplication/x-www-form-urlencoded\n\na=1&b=two", answer);
        }

        [Fact]
        public void FromDataReaderFillsObjectsByColumnName()
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("mug", 2);
            table.Rows.Add("cap", 5);
            // A row of nulls leaves Name null and Count at 0, which shows as ":0".
            table.Rows.Add(null, null);

            // FromDataReader is called on an empty list and yields one Item per row, in row order.
            var items = new List<Item>().FromDataReader(table.CreateDataReader()).ToList();
            Assert.Equal(new[] { "mug:2", "cap:5", ":0" }, items.Select(i => i.Name + ":" + i.Count));
        }

        [Fact]
        public void SimulateValReadsTheLeadingNumber()
        {
            // Val reads the leading digits of a string, and a string with none gives 0. A boolean
            // true gives -1, and a digit character gives its value.
            Assert.Equal(12, SimulateVal.Val("12abc"));
            Assert.Equal(0, SimulateVal.Val("abc"));
            Assert.Equal(-1, SimulateVal.Val((object)true));
            Assert.Equal(7, SimulateVal.Val('7'));
        }

        [Fact]
        public void SimulateIsNumericAcceptsNumbersAndBooleans()
        {
            // Both decimal text and the word "True" count as numeric, while letters and null do
            // not.
            Assert.True(SimulateIsNumeric.IsNumeric("3.5"));
            Assert.True(SimulateIsNumeric.IsNumeric("True"));
            Assert.False(SimulateIsNumeric.IsNumeric("abc"));
            Assert.False(SimulateIsNumeric.IsNumeric(null));
        }
    }
}
