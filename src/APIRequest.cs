/*
 * Sends POST requests over HTTP/1.1. The response body comes back through a ref string, and a bool
 * says whether the call succeeded. callApi posts a JSON body supplied by the caller, while
 * callOAuthApi posts a fixed form-encoded body and takes only the URL. Both force TLS 1.2, bypass
 * any proxy and wait up to five minutes. On failure, responseJson holds either the server's error
 * body or an exception message, so callers must check the return value to know which one they got.
 */
using System;
using System.Net;
using System.IO;
using System.Text;

namespace TORRELIA
{
    public class APIRequest
    {
        public bool callApi(String url, String requestJson, ref String responseJson)
        {
            // This sets a process-wide static, so it affects every other ServicePointManager-based
            // request in the process, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
                httpWReq.Method = "POST";
                httpWReq.Proxy = null;
                httpWReq.ProtocolVersion = HttpVersion.Version11;
                httpWReq.ContentType = "application/json";
                // ContentLength must be the UTF-8 byte count, not the character count; {"a":"é"}
                // is 9 characters but 10 bytes.
                httpWReq.ContentLength = System.Text.Encoding.UTF8.GetBytes(requestJson).Length;
                // Timeout is in milliseconds, so 300000 is five minutes.
                httpWReq.Timeout = 300000;
                using (var stream = httpWReq.GetRequestStream())
                {
                    if (stream == null)
                    {
                        return false;
                    }

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(requestJson);
                    stream.Write(bytes, 0, bytes.Length);
                }
        
                // GetResponse throws a WebException for non-success status codes, which sends
                // control to the catch below instead of reaching return true.
                using (var response = httpWReq.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        responseJson = streamReader.ReadToEnd();
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                // When the server answered with an error status, its body is returned. When no
                // response arrived at all, as with a name-resolution failure or a timeout, an
                // exception message is used instead.
                if (ex.Response != null)
                {
                    using (var errorStreamReader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseJson = errorStreamReader.ReadToEnd();
                    }
                }
                else
                {
                    // Uses the inner exception's message when there is one, otherwise the outer
                    // one.
                    responseJson = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                responseJson = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return false;

            }
        }

        /// <summary>
        /// Uses a fixed client_credentials body with no Authorization header set here, and leaves
        /// the raw response text for the caller to parse.
        /// </summary>
        public bool callOAuthApi(string url, ref string responseJson)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
                httpWReq.Method = "POST";
                httpWReq.Proxy = null;
                httpWReq.ProtocolVersion = HttpVersion.Version11;
                httpWReq.ContentType = "application/x-www-form-urlencoded";
                string strData = "scope=ABHI&grant_type=client_credentials";

                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strData);

                // Unlike callApi, the body is encoded once and the same bytes are used for both
                // ContentLength and the write.
                httpWReq.ContentLength = bytes.Length;
                httpWReq.Timeout = 300000;

                using (var stream = httpWReq.GetRequestStream())
                {
                    if (stream == null)
                    {
                        return false;
                    }

                    stream.Write(bytes, 0, bytes.Length);
                }
          
                using (var response = httpWReq.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    { 
                        responseJson = streamReader.ReadToEnd();
                    }
                }
                return true;

            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var errorStreamReader = new StreamReader(ex.Response.GetResponseStream(), System.Text.Encoding.UTF8))
                    { 
                        responseJson = errorStreamReader.ReadToEnd();
                    }
                }
                else
                {
                    // Unlike callApi, only the outer exception's message is kept here.
                    responseJson = ex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                responseJson = ex.Message;
                return false;
            }

        }
    }
}
