/*
 * Sends templated mail. sendMessage finds a template node among the children of a content node
 * found by search, fills {key} placeholders in its bodies from a dictionary, and sends an HTML
 * mail with a plain-text alternative over SMTP. Server, sender, port, credentials and SSL come
 * from this provider's entry in the services config, looked up by the provider Name, so Initialize
 * must have run before any of them is read. The result is "Mail sent" or the text of the
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using belvoVel.Config;
using belvoVel.Services;
using belvoVel.Services.Logging;
using belvoVel.Services.Messaging;
using TelleNo.Umbraco.Content;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Web;
using Umbraco.Web.Security;

namespace TelleNo.Umbraco.Services.Messaging
{
    internal class UmbracoCommerceMessagingProvider : MessagingProvider
    {
        #region Umbraco UmbracoHelper

        // Made on each use, so template searches work with the current request's context.
        private static UmbracoHelper _umbracoHelper { get { return new UmbracoHelper(UmbracoContext.Current); } }

        #endregion

        #region General Properties

        /// <summary>
        /// Empty strings and -1 mean "not loaded yet"; each getter fills its field from config on
        /// first read and keeps it afterwards.
        /// </summary>
        private string _smtpserver = "";
        private string _emailFrom = "";
        private string _username = "";
        private string _password = "";
        private Int32 _port = -1;

        private bool _SSL;

        private string _htmlMessage;
        private string _txtMessage;
        private string _subject;
        private string _htmlheader;
        private string _htmlfooter;
        private string _bcc;
        private string _cc;
        private string _emailFromString;

        #endregion

        #region CommerceProvider Implementation

        public override bool IsActive { get; set; }

       

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // A null config is rejected before the base class sees it.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (string.IsNullOrEmpty(name))
            {
                // When no name is given, this default also becomes the key that the settings
                // getters use to find the provider's config entry.
                name = "Umbraco Commerce Messaging Provider";
            }

            if (string.IsNullOrEmpty(config["description"]))
            {
                // The key is removed first because NameValueCollection.Add appends to an existing
                // key instead of replacing its value.
                config.Remove("description");
                config.Add("description", "Umbraco Commerce Messaging Provider");
            }

            base.Initialize(name, config);
        }

        #endregion

        #region Default Properties

        public string smtpserver
        {
            get
            {
                // An empty config value is read again on each access, since the empty string also
                // means "not loaded".
                if (string.IsNullOrEmpty(_smtpserver))
                {
                    ServicesSection sc = ProviderUtils.GetServiceSection();
                    _smtpserver = sc.MessagingProviders[this.Name].Parameters["smtpserver"];
                }
                return _smtpserver;
            }
        }

        public string emailFrom
        {
            
            get
            {
                if (string.IsNullOrEmpty(_emailFrom))
                {
                    ServicesSection sc = ProviderUtils.GetServiceSection();
                    _emailFrom = sc.MessagingProviders[this.Name].Parameters["emailFrom"];
                }
                return _emailFrom;
            }
        }

        public Int32 port
        {
            get
            {
                // Convert.ToInt32 turns a missing port parameter into 0, which is then cached
                // because it is no longer -1.
                if (_port == -1)
                {
                    ServicesSection sc = ProviderUtils.GetServiceSection();
                    _port = System.Convert.ToInt32(sc.MessagingProviders[this.Name].Parameters["port"]);
                }
                return _port;

            }
        }

        public string username
        {
            get
            {
                if (string.IsNullOrEmpty(_username))
                {
                    ServicesSection sc = ProviderUtils.GetServiceSection();
                    _username = sc.MessagingProviders[this.Name].Parameters["username"];
                }
                return _username;
            }
        }

        public string password
        {
            get
            {
                if (string.IsNullOrEmpty(_password))
                {
                    ServicesSection sc = ProviderUtils.GetServiceSection();
                    _password = sc.MessagingProviders[this.Name].Parameters["password"];
                }
                return _password;
            }
          
        }

        public bool SSL
        {
            get
            {
                // SSL is not cached and is read from config on every access; a missing parameter
                // converts to false.
                ServicesSection sc = ProviderUtils.GetServiceSection();
                _SSL = System.Convert.ToBoolean(sc.MessagingProviders[this.Name].Parameters["SSL"]);
                return _SSL;
            }
      }

        #endregion

        #region Commerce Email Methods

        /// <summary>
        /// Looks up the template whose name, lowercased and with spaces removed, equals emailtype,
        /// so "Order Confirmation" matches "orderconfirmation"; with several matches, the last one
        /// wins. One mail is made at a time, as the template fields are shared by every caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override string sendMessage(string recipient, string emailtype, Dictionary<string, string> dictionary)
        {
            // With no template root or no matching template, the template fields stay empty, so no
            // mail is sent and the error text below is returned.
            var emails = _umbracoHelper.TypedSearch(elvavelSettingsData.emailTemplateAlias, true).FirstOrDefault();

            // The template fields are instance fields, so they are cleared first; values from an
            // earlier call are never reused.
            _htmlMessage = _txtMessage = _subject = _htmlheader = _htmlfooter = _bcc = _cc = _emailFromString = null;
            foreach (var email in emails == null ? Enumerable.Empty<IPublishedContent>() : emails.Children)
            {
                // Spaces are removed from the template name but not from emailtype. For example,
                // "Order Confirmation" becomes "orderconfirmation", so emailtype "Order
                // Confirmation" would not match.
                if ((email.Name.Replace(" ",null).ToLower() == emailtype.ToLower()))
                {
                    _htmlMessage = email.GetPropertyValue("htmlMessageBody").ToString();
                    _txtMessage = email.GetPropertyValue("plainTextMessageBody").ToString();
                    _subject = email.GetPropertyValue("subject").ToString();
                    _htmlheader = email.GetPropertyValue("header").ToString();
                    _htmlfooter = email.GetPropertyValue("footer").ToString();

                    _bcc = email.GetPropertyValue("bcc").ToString();
                    _cc = email.GetPropertyValue("cc").ToString();
                    _emailFromString = email.GetPropertyValue("from").ToString();
                }
            }

            MailMessage objeto_mail;
            SmtpClient client;
            try
            {
                objeto_mail = new MailMessage();
                client = new SmtpClient(smtpserver);

                // The sender address is always the configured emailFrom; the template's "from"
                // value only supplies the display name.
                if (String.IsNullOrEmpty(_emailFromString))
                {
                    objeto_mail.From = new MailAddress(emailFrom);
                }
                else
                {
                    objeto_mail.From = new MailAddress(emailFrom, _emailFromString);
                }
                
                // MailAddressCollection.Add(string) accepts comma-separated addresses, so
                // recipient, bcc and cc may each hold several.
                objeto_mail.To.Add(recipient);

                if (!String.IsNullOrEmpty(_bcc))
                {
                    objeto_mail.Bcc.Add(_bcc);
                }

                if (!String.IsNullOrEmpty(_cc))
                {
                    objeto_mail.CC.Add(_cc);
                }

                objeto_mail.Subject = _subject;
                objeto_mail.IsBodyHtml = true;
                // The plain-text view is added before the HTML one, so mail clients that prefer
                // the last alternative show the HTML. Header and footer wrap only the HTML body
                // and are not run through replaceText.
                objeto_mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(replaceText(_txtMessage, dictionary), null, "text/plain"));
                objeto_mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(_htmlheader + replaceText(_htmlMessage, dictionary) + _htmlfooter, null, "text/html"));
                // Port, credentials and SSL are read through their getters here, which may touch
                // the config for each one.
                client.Port = port;
                client.Credentials = new System.Net.NetworkCredential(username, password);
                client.EnableSsl = SSL;
                client.Send(objeto_mail);
                
                return "Mail sent";
            }
            catch(Exception ex)
            {
                // Any failure, from a bad address to an SMTP error, is logged and its text
                // returned instead of thrown, so callers have to compare the result with "Mail
                // sent".
                LoggingService.Log("Email Failed to Send", DateTime.Now, ex.ToString());
                return ex.ToString();
            }
            
        }

        private string replaceText(string inputText, Dictionary<string, string> dictionary)
        {
            // Each {word} placeholder is replaced by the dictionary value for that word, so "Order
            // {orderId}" with orderId mapped to "1001" gives "Order 1001". A key not in the
            // dictionary yields null, which Regex.Replace inserts as nothing, so the placeholder
            // disappears.
            return Regex.Replace(inputText, @"\{(\w+)\}", m =>
            {
                string _value;

                return dictionary.TryGetValue(m.Groups[1].Value, out _value) ? _value : null;
            });
        }
        #endregion

    }
}
