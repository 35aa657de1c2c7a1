// Stand-in for WebOperationContext.CreateTextResponse(string, string, Encoding), which Mono's run-time
// System.ServiceModel.Web lacks. Compiled into TORRELIA off Windows only (see src/TORRELIA.csproj).
// Mono's encoder writes a raw body only for its internal WebMessageFormatter+RawMessage, and takes the
// content type from the HttpResponseMessageProperty of the message.
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel.Channels;
using System.Text;

namespace System.ServiceModel.Web
{
    public static class WebOperationContextExtensions
    {
        public static Message CreateTextResponse(this WebOperationContext context, string text, string contentType, Encoding encoding)
        {
            Type rawMessage = typeof(WebOperationContext).Assembly.GetType("System.ServiceModel.Dispatcher.WebMessageFormatter+RawMessage", true);
            Stream body = new MemoryStream(encoding.GetBytes(text));
            Message message = (Message)Activator.CreateInstance(rawMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { body }, null);
            message.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Raw);
            HttpResponseMessageProperty response = new HttpResponseMessageProperty();
            response.Headers[HttpResponseHeader.ContentType] = contentType;
            message.Properties[HttpResponseMessageProperty.Name] = response;
            return message;
        }
    }
}
