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
            // ASCII encoding turns every non-ASCII character into '?', so the posted body differs
            // from the input whenever it has such characters.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] data = encoding.GetBytes(XmlPostData);
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(Url));

            request.Method = "POST";
            request.KeepAlive = false;
            request.UserAgent = "ConfigCommerce";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is taken from the string length; this equals the byte count only
            // because ASCII gives one byte per character.
            request.ContentLength = XmlPostData.Length;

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
