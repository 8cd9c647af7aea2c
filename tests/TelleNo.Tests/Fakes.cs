using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using belvoVel.Services.Logging;
using TelleNo.Models;

namespace TelleNo.Tests
{
    /// <summary>
    /// For the rule tests that run without the site: a request on localhost and the logging facade
    /// primed with an in-memory provider (the licence manager logs through it), and models built
    /// without their constructors.
    /// </summary>
    public static class Fakes
    {
        public static readonly List<string> Logged = new List<string>();

        class MemoryLog : LoggingProvider
        {
            public override bool IsActive { get; set; } = true;
            public override void CreateLog(string message, DateTime currentDate, string details, object source, string filePath, int logType)
            {
                lock (Logged) Logged.Add(message);
            }
        }

        public static void Prime()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var log = new MemoryLog();
            log.Initialize("memoryLog", null);
            var logs = new LoggingProviderCollection { log };
            Set(typeof(LoggingService), "_providers", logs);
            Set(typeof(LoggingService), "_provider", log);
        }

        static void Set(Type t, string field, object value)
        {
            t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>
        /// An order of the given lines, built without its constructor (which loads the currency
        /// service behind the licence check); the lists the rules read are set as the constructor sets them.
        /// </summary>
        public static Order Order(params OrderLine[] lines)
        {
            var order = (Order)FormatterServices.GetUninitializedObject(typeof(Order));
            order.OrderLines = new List<OrderLine>(lines);
            order.Discounts = new List<Discount>();
            return order;
        }

        /// <summary>A line built the same way, with the rounding digits its field initialiser sets.</summary>
        public static OrderLine Line(string sku, int quantity, decimal price)
        {
            var line = (OrderLine)FormatterServices.GetUninitializedObject(typeof(OrderLine));
            typeof(OrderLine).GetField("currencyDecimals", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(line, CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits);
            line.Sku = sku;
            line.Quantity = quantity;
            line.PricePaid = price;
            line.Discounts = new List<Discount>();
            return line;
        }
    }
}
