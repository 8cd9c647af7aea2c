using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using belvoVel.Services.Logging;
using TelleNo.Models;
using TelleNo.Services.Currency;

namespace TelleNo.Tests
{
    /// <summary>
    /// For the rule tests that run without the site: a request on localhost, and the logging and
    /// currency facades primed with in-memory providers so that models can be built.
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

        class OneCurrency : CurrencyProvider
        {
            readonly Currency gbp = new Currency { CurrencyID = 1, Name = "Pound", IsoCode = "GBP", Symbol = "£", ExchangeRate = 1 };
            public override bool IsActive { get; set; } = true;
            public override IEnumerable<Currency> GetCurrencies() { return new[] { gbp }; }
            public override Currency GetCurrency(int currencyID) { return gbp; }
            public override Currency GetCurrencyByIso(string isoCode) { return gbp; }
            public override Currency GetDefaultCurrency() { return gbp; }
            public override void UpdateCurrency(int currencyID, string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate) { }
            public override int AddCurrency(string name, string isoCode, string symbol, string htmlSymbol, decimal exchangeRate) { return 1; }
            public override void DeleteCurrency(int currencyID) { }
        }

        public static void Prime()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var log = new MemoryLog();
            log.Initialize("memoryLog", null);
            var logs = new LoggingProviderCollection { log };
            Set(typeof(LoggingService), "_providers", logs);
            Set(typeof(LoggingService), "_provider", log);
            Set(typeof(CurrencyService), "_provider", new OneCurrency());
        }

        static void Set(Type t, string field, object value)
        {
            t.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        public static Order Order(params OrderLine[] lines)
        {
            Prime();
            var order = new Order { Discounts = new List<Discount>() };
            foreach (var l in lines) order.OrderLines.Add(l);
            return order;
        }

        public static OrderLine Line(string sku, int quantity, decimal price)
        {
            Prime();
            return new OrderLine { Sku = sku, Quantity = quantity, PricePaid = price, Discounts = new List<Discount>() };
        }
    }
}
