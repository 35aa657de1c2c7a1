// Stand-in for IIS: serves TORRELIA.Service1 with WebServiceHost at http://localhost:8090/Service1.svc/
// until it is stopped, with src/Web.config as its configuration. Run it from the repository root.
using System;
using System.ServiceModel.Web;
using System.Threading;

namespace TORRELIA.Host
{
    public class Program
    {
        public static void Main()
        {
            using (WebServiceHost host = new WebServiceHost(typeof(Service1), new Uri("http://localhost:8090/Service1.svc/")))
            {
                host.Open();
                Console.WriteLine("TORRELIA listening at http://localhost:8090/Service1.svc/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
