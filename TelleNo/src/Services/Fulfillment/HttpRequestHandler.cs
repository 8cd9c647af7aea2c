using System;
using System.Web;

namespace TelleNo.Services.Fulfillment
{
    /// <summary>
    /// Summary description for HttpRequestHandler
    /// </summary>
    public class HttpRequestHandler
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public HttpRequestHandler(string url)
        {
            Url = url;
        }

        public string POST(string XmlPostData)
        {
            // UTF-8 (XML's default encoding, no byte order mark) keeps every character of the input.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            byte[] data = encoding.GetBytes(XmlPostData);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(Url));

            request.Method = "POST";
            request.KeepAlive = false;
            request.UserAgent = "ConfigCommerce";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is the byte count, which is more than the string length when a
            // character takes several bytes.
            request.ContentLength = data.Length;

            System.IO.Stream newStream = request.GetRequestStream();

            newStream.Write(data, 0, data.Length);
            newStream.Close();
            // GetResponse throws for error status codes before the try block, so those exceptions
            // reach the caller unwrapped.
            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
            string sResult = "";

            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    sResult = reader.ReadToEnd();
                }
                response.Close();
                return sResult;
            }
            catch (Exception x)
            {
                // Only reading the response is wrapped; the message keeps the full text of the
                // inner exception.
                throw new Exception("Http Request has failed. Exception: " + x.ToString());
            }
        }
    }
}
