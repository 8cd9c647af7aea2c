using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System;

namespace belvoVel.Services
{
    public static class HttpRequestHelper
    {
        #region Get Request (both with and without cookieJar)

        /// <summary>
        /// Without a cookie jar each call starts with no cookies; the null selects the
        /// CookieContainer overload.
        /// </summary>
        public static HttpResponseMessage Get(string serviceEndPoint, string route)
        {
            return Get(serviceEndPoint, route, null);
        }


        public static HttpResponseMessage Get(string serviceEndPoint, string route, CookieContainer cookieJar)
        {
            var acceptHeaders = new string[] { "*/*" };
            return Get(serviceEndPoint, route, acceptHeaders, cookieJar);
        }

        /// <summary>
        /// Every request made through these defaults advertises all three encodings, but the
        /// handler decompresses only gzip and deflate.
        /// </summary>
        public static HttpResponseMessage Get(string serviceEndPoint, string route, string[] acceptHeaders, CookieContainer cookieJar)
        {
            var acceptEncodingHeaders = new string[] { "gzip", "deflate", "sdch" };
            return Get(serviceEndPoint, route, acceptHeaders, acceptEncodingHeaders, cookieJar);
        }

        public static HttpResponseMessage Get(string serviceEndPoint, string route, string[] acceptHeaders, string[] acceptEncodingHeaders, CookieContainer cookieJar)
        {
            // string.IsNullOrEmpty makes both a null and an empty value throw
            // ArgumentNullException, so GET needs a non-empty route.
            if (string.IsNullOrEmpty(serviceEndPoint))
            {
                throw new ArgumentNullException("serviceEndPoint");
            }

            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentNullException("route");
            }

            var httpRequestMessage = PrepareHttpRequestMessage(HttpMethod.Get, new Uri(new Uri(serviceEndPoint), route), acceptHeaders, acceptEncodingHeaders);

            return CreateHttpResponseMessage(httpRequestMessage, cookieJar);
        }

        #endregion Get Request (both with and without cookieJar)

        #region Post Request (both with and without cookieJar)

        /// <summary>
        /// With sendAsJson false the body goes out as XML; the JSON formatter built by later
        /// overloads takes effect only when sendAsJson is true.
        /// </summary>
        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj)
        {
            return Post<T>(serviceEndPoint, route, obj, false, null);
        }

        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj, CookieContainer cookieJar)
        {
            return Post<T>(serviceEndPoint, route, obj, false, cookieJar);
        }

        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, CookieContainer cookieJar)
        {
            // The private DefaultJsonMediaTypeFormatter writes $type entries that give each
            // object's full .NET type name into the JSON.
            MediaTypeFormatter mediaTypeFormatter = new DefaultJsonMediaTypeFormatter();
            return Post(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, cookieJar);
        }
        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, CookieContainer cookieJar)
        {
            var acceptHeaders = new string[] { "*/*" };
            return Post(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, acceptHeaders, cookieJar);
        }

        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, string[] acceptHeaders, CookieContainer cookieJar)
        {
            var acceptEncodingHeaders = new string[] { "gzip", "deflate", "sdch" };
            return Post(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, acceptHeaders, acceptEncodingHeaders, cookieJar);
        }

        public static HttpResponseMessage Post<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, string[] acceptHeaders, string[] acceptEncodingHeaders, CookieContainer cookieJar)
        {
            // Only serviceEndPoint is checked here; it must also parse as an absolute URI, or new
            // Uri throws UriFormatException.
            if (string.IsNullOrEmpty(serviceEndPoint))
            {
                throw new ArgumentNullException("serviceEndPoint");
            }

            HttpRequestMessage httpRequestMessage;
            // Unlike GET, PUT and DELETE, POST accepts an empty route and then posts to the
            // endpoint URI unchanged; a non-empty route is combined with the endpoint as in Get.
            if(route == string.Empty)
                httpRequestMessage = PrepareHttpRequestMessage(HttpMethod.Post, new Uri(serviceEndPoint), acceptHeaders, acceptEncodingHeaders);
            else
                httpRequestMessage = PrepareHttpRequestMessage(HttpMethod.Post, new Uri(new Uri(serviceEndPoint), route), acceptHeaders, acceptEncodingHeaders);
            // The request built above supplies only its URI and headers; the body-sending overload
            // posts to that URI with its own call.
            return CreateHttpResponseMessage(httpRequestMessage, obj, sendAsJson, mediaTypeFormatter, cookieJar);
        }
        #endregion Post Request (both with and without cookieJar)

        #region Put Request (both with and without cookieJar)

        /// <summary>
        /// The null selects the CookieContainer overload, which adds sendAsJson false, so Put also
        /// defaults to an XML body.
        /// </summary>
        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj)
        {
            return Put<T>(serviceEndPoint, route, obj, null);
        }

        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj, CookieContainer cookieJar)
        {
            return Put<T>(serviceEndPoint, route, obj, false, cookieJar);
        }
        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, CookieContainer cookieJar)
        {
            MediaTypeFormatter mediaTypeFormatter = new DefaultJsonMediaTypeFormatter();
            return Put<T>(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, cookieJar);
        }

        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, CookieContainer cookieJar)
        {
            var acceptHeaders = new string[] { "*/*" };
            return Put(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, acceptHeaders, cookieJar);
        }

        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, string[] acceptHeaders, CookieContainer cookieJar)
        {
            var acceptEncodingHeaders = new string[] { "gzip", "deflate", "sdch" };
            return Put(serviceEndPoint, route, obj, sendAsJson, mediaTypeFormatter, acceptHeaders, acceptEncodingHeaders, cookieJar);
        }

        public static HttpResponseMessage Put<T>(string serviceEndPoint, string route, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, string[] acceptHeaders, string[] acceptEncodingHeaders, CookieContainer cookieJar)
        {
            if (string.IsNullOrEmpty(serviceEndPoint))
            {
                throw new ArgumentNullException("serviceEndPoint");
            }

            // PUT, like GET and DELETE, rejects a null or empty route.
            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentNullException("route");
            }

            var httpRequestMessage = PrepareHttpRequestMessage(HttpMethod.Put, new Uri(new Uri(serviceEndPoint), route), acceptHeaders, acceptEncodingHeaders);

            return CreateHttpResponseMessage(httpRequestMessage, obj, sendAsJson, mediaTypeFormatter, cookieJar);
        }

        #endregion Put Request (both with and without cookieJar)

        #region Delete Request (both with and without cookieJar)

        public static HttpResponseMessage Delete(string serviceEndPoint, string route)
        {
            return Delete(serviceEndPoint, route, null);
        }

        public static HttpResponseMessage Delete(string serviceEndPoint, string route, CookieContainer cookieJar)
        {
            var acceptHeaders = new string[] { "*/*" };
            return Delete(serviceEndPoint, route, acceptHeaders, cookieJar);
        }

        public static HttpResponseMessage Delete(string serviceEndPoint, string route, string[] acceptHeaders, CookieContainer cookieJar)
        {
            var acceptEncodingHeaders = new string[] { "gzip", "deflate", "sdch" };
            return Delete(serviceEndPoint, route, acceptHeaders, acceptEncodingHeaders, cookieJar);
        }

        public static HttpResponseMessage Delete(string serviceEndPoint, string route, string[] acceptHeaders, string[] acceptEncodingHeaders, CookieContainer cookieJar)
        {
            if (string.IsNullOrEmpty(serviceEndPoint))
            {
                throw new ArgumentNullException("serviceEndPoint");
            }

            if (string.IsNullOrEmpty(route))
            {
                throw new ArgumentNullException("route");
            }

            var httpRequestMessage = PrepareHttpRequestMessage(HttpMethod.Delete, new Uri(new Uri(serviceEndPoint), route), acceptHeaders, acceptEncodingHeaders);

            return CreateHttpResponseMessage(httpRequestMessage, cookieJar);
        }

        #endregion Delete Request (both with and without cookieJar)

        /// <summary>
        /// Each Accept value must be a valid media type, or MediaTypeWithQualityHeaderValue throws
        /// FormatException; neither array may be null, since both are iterated without a check.
        /// </summary>
        private static HttpRequestMessage PrepareHttpRequestMessage(HttpMethod httpMethod, Uri uri, string[] acceptHeaders, string[] acceptEncodingHeaders)
        {
            var httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            foreach (var header in acceptHeaders)
            {
                httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(header));
            }

            foreach (var header in acceptEncodingHeaders)
            {
                httpRequestMessage.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue(header));
            }

            return httpRequestMessage;
        }

        private static HttpResponseMessage CreateHttpResponseMessage(HttpRequestMessage request, CookieContainer cookieJar)
        {
            HttpResponseMessage httpResponseMessage;
            // Each call gets a fresh client and handler; disposing the client at the end of the
            // using block also disposes its handler, while the returned response stays with the
            // caller.
            using (var httpClient = CreateNewHttpClient(request, cookieJar))
            {
                // .Result blocks the calling thread until the response arrives, and failures
                // surface wrapped in AggregateException.
                httpResponseMessage = httpClient.SendAsync(request).Result;
            }

            return httpResponseMessage;
        }

        private static HttpResponseMessage CreateHttpResponseMessage<T>(HttpRequestMessage request, T obj, bool sendAsJson, MediaTypeFormatter mediaTypeFormatter, CookieContainer cookieJar)
        {
            //check if the supplied object is of System.Net.Http.HttpContent type
            if (obj != null && typeof(HttpContent).IsAssignableFrom(obj.GetType()))
            {
                return CreateHttpResponseMessage(request, (HttpContent)(object)obj, cookieJar);
            }

            HttpResponseMessage httpResponseMessage;
            using (var httpClient = CreateNewHttpClient(request, cookieJar))
            {
                // Only the verb and URI of the prepared request are reused: PostAsync and PutAsync
                // create their own request, which is why CreateNewHttpClient copies the Accept
                // headers onto the client.
                if (request.Method == HttpMethod.Post)
                {
                    if (sendAsJson)
                    {
                        // The formatter writes obj as JSON, using either the caller's formatter or
                        // the default one with embedded type names.
                        httpResponseMessage = httpClient.PostAsync(request.RequestUri.OriginalString, obj, mediaTypeFormatter).Result;  
                    }
                    else
                    {
                        // PostAsXmlAsync serializes obj with the XML media type formatter and
                        // ignores mediaTypeFormatter.
                        httpResponseMessage = httpClient.PostAsXmlAsync(request.RequestUri.OriginalString, obj).Result;
                    }
                }
                else if (request.Method == HttpMethod.Put)
                {
                    if (sendAsJson)
                    {
                        httpResponseMessage = httpClient.PutAsync(request.RequestUri.OriginalString, obj, mediaTypeFormatter).Result;

                    }
                    else
                    {
                        httpResponseMessage = httpClient.PutAsXmlAsync(request.RequestUri.OriginalString, obj).Result;

                    }
                }
                else
                {
                    throw new NotSupportedException("The request HTTP verb is not supported for this type of action; verb: " + request.Method.Method);
                }
            }

            return httpResponseMessage;
        }

        /// <summary>
        /// Sends already-built HttpContent according to the verb, with the same Post and Put
        /// restriction as the generic overload.
        /// </summary>
        private static HttpResponseMessage CreateHttpResponseMessage(HttpRequestMessage request, HttpContent form, CookieContainer cookieJar)
        {
            HttpResponseMessage httpResponseMessage;
            using (var httpClient = CreateNewHttpClient(request, cookieJar))
            {

                if (request.Method == HttpMethod.Post)
                {
                    // PostAsync with HttpContent sends the content and its own content headers
                    // unchanged.
                    httpResponseMessage = httpClient.PostAsync(request.RequestUri.OriginalString, form).Result;
                }
                else if (request.Method == HttpMethod.Put)
                {
                    httpResponseMessage = httpClient.PutAsync(request.RequestUri.OriginalString, form).Result;

                }
                else
                {
                    throw new NotSupportedException("The request HTTP verb is not supported for this type of action; verb: " + request.Method.Method);
                }
            }

            return httpResponseMessage;
        }

        private static HttpClient CreateNewHttpClient(HttpRequestMessage request, CookieContainer cookieJar = null)
        {
            HttpClientHandler handler;
            HttpClient httpClient;
            // The requests advertise gzip and deflate, so the handler decompresses the answers.
            if (cookieJar != null)
            {
                // UseCookies with the caller's container stores cookies set by responses in that
                // container, so passing the same jar to later calls keeps a session.
                handler = new HttpClientHandler() { CookieContainer = cookieJar, UseCookies = true, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
                httpClient = new HttpClient(handler);
            }
            else
            {
                // Without a jar the handler's own cookie container is dropped with the client, so
                // no cookies carry over between calls.
                handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
                httpClient = new HttpClient(handler);
            }

            // Copies the prepared Accept and Accept-Encoding values onto the client so they also
            // go out on the requests the client builds itself in the Post and Put paths.
            foreach (var accept in request.Headers.Accept)
            {
                httpClient.DefaultRequestHeaders.Accept.Add(accept);
            }

            foreach (var acceptEncoding in request.Headers.AcceptEncoding)
            {
                httpClient.DefaultRequestHeaders.AcceptEncoding.Add(acceptEncoding);
            }

            return httpClient;
        }

        /// <summary>
        /// JSON formatter used when a Post or Put overload supplies no formatter of its own and
        /// sendAsJson is true.
        /// </summary>
        private class DefaultJsonMediaTypeFormatter : JsonMediaTypeFormatter
        {
            public DefaultJsonMediaTypeFormatter()
            {
                // going to default serializer settings for the formatter
                SerializerSettings = new JsonSerializerSettings();

                // JSON formatter will serialize or deserialize a CLR type based on the actual type
                // as defined by the object itself.
                SerializerSettings.TypeNameHandling = TypeNameHandling.All;

                // always writing type name Full, regardless it is defined in the same assembly or different.
                SerializerSettings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Full;

                // formatting the types without indentation
                SerializerSettings.Formatting = Formatting.None;
            }

            /// <summary>
            /// Hides the base property with one that only forwards to it, so reads and writes here
            /// act on the base formatter's settings.
            /// </summary>
            public new JsonSerializerSettings SerializerSettings
            {
                get { return base.SerializerSettings; }
                set { base.SerializerSettings = value; }
            }
        }
    }
}
