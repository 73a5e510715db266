/*
 * Sends HTTP requests and gives back the reply body as text. A WebGetRequest keeps the url and
 * credentials and sends a GET through WebHelpers.send, while WebPostRequest first gathers fields
 * with Add and then sends them as a POST body through the same method. send builds the request
 * with create, writes any body, and reads the reply as UTF-8, turning every failure into a "-ERR"
 * line. MultipartFormDataPost builds its whole body in memory before it posts, and it returns the
 * response object itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace zalrador
{
    /// <summary>
    /// A GET whose reply body comes back as text. Failures come back as text too: "-ERR 401
    /// Unauthorized" for a refused request, "-ERR message" when the server cannot be reached.
    /// </summary>
    public class WebGetRequest
    {
        /// <summary>
        /// These are protected so that the POST override can pass the same values to send.
        /// </summary>
        protected string url, user, pass;

        public WebGetRequest(string xurl, string xuser, string xpass)
        {
            url = xurl;
            user = xuser;
            pass = xpass;
        }

        public virtual string GetResponse()
        {
            return WebHelpers.send(url, user, pass, "GET", null, null);
        }
    }

    /// <summary>
    /// A POST of name=value fields as application/x-www-form-urlencoded.
    /// </summary>
    public class WebPostRequest : WebGetRequest
    {
        StringBuilder form = new StringBuilder();

        public WebPostRequest(string xurl, string xuser, string xpass) : base(xurl, xuser, xpass)
        {
        }

        public void Add(string name, string value)
        {
            // Fields are joined by '&'; Add("a","1") and then Add("b","x y") gives "a=1&b=x+y",
            // because UrlEncode writes a space as '+'.
            if (form.Length > 0) form.Append('&');
            // A null value is still sent, as "name=".
            form.AppendFormat("{0}={1}", WebUtility.UrlEncode(name), WebUtility.UrlEncode(value ?? ""));
        }

        public override string GetResponse()
        {
            // If Add was never called, the POST goes out with a body of zero bytes.
            return WebHelpers.send(url, user, pass, "POST", "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes(form.ToString()));
        }
    }

    public static class WebHelpers
    {
        /// <summary>
        /// With a user, Basic credentials are given for the server's 401 challenge.
        /// </summary>
        static HttpWebRequest create(string url, string user, string pass, string method)
        {
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url);
            r.Method = method;
            // With a null or empty user no credentials are set, and a null pass is sent as "".
            if (!string.IsNullOrEmpty(user))
                r.Credentials = new NetworkCredential(user, pass ?? "");
            return r;
        }

        static string read(WebResponse r)
        {
            // Disposing r after the reader also closes the response; the body is decoded as UTF-8
            // whatever charset the server declares.
            using (r)
            using (StreamReader sr = new StreamReader(r.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }

        internal static string send(string url, string user, string pass, string method, string type, byte[] body)
        {
            try
            {
                HttpWebRequest r = create(url, user, pass, method);
                // A GET passes a null body, so no request stream is opened; ContentLength must be
                // set before GetRequestStream is called.
                if (body != null)
                {
                    r.ContentType = type;
                    r.ContentLength = body.Length;
                    using (Stream s = r.GetRequestStream())
                        s.Write(body, 0, body.Length);
                }
                return read(r.GetResponse());
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                // A WebException that carries an HTTP response means the server answered with an
                // error status; for a 401 the status line reads "-ERR 401 Unauthorized".
                HttpWebResponse hr = (HttpWebResponse)e.Response;
                string status = String.Format("-ERR {0} {1}", (int)hr.StatusCode, hr.StatusDescription);
                string text = "";
                try
                {
                    // If the error body cannot be read, text stays "" and the status line is
                    // returned.
                    text = read(hr);
                }
                catch (Exception e2)
                {
                    stat.imsg("web: {0} {1}: reading error body failed {2}", method, url, e2.Message);
                }
                stat.imsg("web: {0} {1}: {2} [{3}]", method, url, status, text);
                // The server's own -ERR line is kept; any other error page becomes the status line.
                return text.StartsWith("-ERR") ? text : status;
            }
            catch (Exception e)
            {
                // Failures with no HTTP reply, such as name lookup, connection or timeout errors,
                // come back as "-ERR " followed by the exception message.
                stat.imsg("web: {0} {1} failed: {2}", method, url, e.Message);
                return "-ERR " + e.Message;
            }
        }

        /// <summary>
        /// Posts the form as multipart/form-data: a byte[] value is a file part named by its key
        /// and carrying filename, any other value a plain field. Errors are thrown to the caller.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(string url, string filename, Dictionary<string, object> form, string user, string pass)
        {
            // A fresh Guid on each call makes it unlikely that the boundary appears inside a field
            // or a file.
            string boundary = "----------" + Guid.NewGuid().ToString("N");
            MemoryStream ms = new MemoryStream();
            foreach (KeyValuePair<string, object> kv in form)
            {
                string head;
                byte[] data = kv.Value as byte[];
                // Every byte[] value in the form carries the same filename.
                if (data != null)
                    head = String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                        boundary, kv.Key, filename);
                else
                {
                    head = String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n", boundary, kv.Key);
                    data = Encoding.UTF8.GetBytes(kv.Value == null ? "" : kv.Value.ToString());
                }
                byte[] h = Encoding.UTF8.GetBytes(head);
                ms.Write(h, 0, h.Length);
                ms.Write(data, 0, data.Length);
                // A CRLF ends each part's data before the next boundary line.
                ms.Write(new byte[] { 13, 10 }, 0, 2);
            }
            // The boundary followed by "--" closes the body.
            byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            ms.Write(end, 0, end.Length);

            HttpWebRequest r = create(url, user, pass, "POST");
            r.ContentType = "multipart/form-data; boundary=" + boundary;
            // The body is complete in memory at this point, so its exact length is known before
            // the request stream opens.
            r.ContentLength = ms.Length;
            using (Stream s = r.GetRequestStream())
                ms.WriteTo(s);
            // The caller owns the returned response and must dispose it; an error status throws
            // here instead of returning.
            return (HttpWebResponse)r.GetResponse();
        }
    }
}
