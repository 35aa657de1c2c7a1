using System;
using System.Net;
using System.IO;
using System.Text;

namespace TORRELIA
{
    public class APIRequest
    {
        public bool callApi1(String url, String requestXML, ref String responseXML)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(url);
                httpWReq.Method = "POST";
                httpWReq.Proxy = null;
                httpWReq.ProtocolVersion = HttpVersion.Version11;
                httpWReq.ContentType = "application/json";
                String strData = requestXML;
                httpWReq.ContentLength = System.Text.Encoding.UTF8.GetBytes(strData).Length;
                httpWReq.Timeout = 300000;
                using (var stream = httpWReq.GetRequestStream())
                {
                    if (stream == null)
                    {
                        return false;
                    }

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strData);
                    stream.Write(bytes, 0, bytes.Length);
                }
        
                using (var response = (HttpWebResponse)httpWReq.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        string responseText = streamReader.ReadToEnd();
                        responseXML = responseText;
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var errorStreamReader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        string errorResponseText = errorStreamReader.ReadToEnd();
                        responseXML = errorResponseText;
                    }
                }
                else
                {
                    responseXML = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                responseXML = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return false;

            }
        }

        public bool callApi2(string url, ref string responseXML)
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
          
                using (var response = (HttpWebResponse)httpWReq.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    { 
                        string responseText = streamReader.ReadToEnd();
                        responseXML = responseText;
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
                        string errorResponseText = errorStreamReader.ReadToEnd();
                        responseXML = errorResponseText;
                    }
                }
                else
                {
                    responseXML = ex.Message;
                }
                return false;
            }
            catch (Exception ex)
            {
                responseXML = ex.Message;
                return false;
            }

        }
    }
}
