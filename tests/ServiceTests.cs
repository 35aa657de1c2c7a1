using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace TORRELIA.Tests
{
    // The service under WebServiceHost with src/Web.config's settings, against the gateway stand-in.
    public class ServiceFixture : IDisposable
    {
        public Gateway.Gateway Gateway;
        readonly WebServiceHost host;

        public ServiceFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "TORRELIA.slnx")))
                root = Path.GetDirectoryName(root);
            Directory.SetCurrentDirectory(root);
            Gateway = StartGateway(new X509Certificate2("stubs/keys/client.crt"));
            host = new WebServiceHost(typeof(Service1), new Uri("http://localhost:8090/Service1.svc/"));
            host.Open();
        }

        public Gateway.Gateway StartGateway(X509Certificate2 clientCertificate)
        {
            var gateway = new Gateway.Gateway(ConfigurationManager.AppSettings["GatewayUrl"], clientCertificate, "stubs/keys/gateway_private.pem");
            gateway.Start();
            return gateway;
        }

        public void Dispose()
        {
            host.Close();
            Gateway.Stop();
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        const string Mobile = "919800000001";
        readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service) => this.service = service;

        static JObject Post(string job, string json)
        {
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = client.PostAsync("http://localhost:8090/Service1.svc/" + job, new StringContent(json, Encoding.UTF8, "application/json")).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        static JObject GenerateOtp() =>
            Post("OTPGeneration", "{\"OTPGenAndSMSEmailDispatchOrchestrationRequestDTO\":{\"requestString\":{\"AXIOMRequestDTO\":{\"pno\":\"" + Mobile + "\"}}}}");

        static JObject ValidateOtp(string refNo, string otp) =>
            Post("OTPValidation", "{\"VerifyOTPRestRequestDTO\":{\"requestString\":{\"refNo\":\"" + refNo + "\",\"passwordValue\":\"" + otp + "\"}}}");

        [Fact]
        public void OtpGenerationSendsAnOtpToTheMobile()
        {
            string refNo = (string)GenerateOtp().SelectToken("responseString.refNo");

            Assert.NotNull(refNo);
            Assert.Equal(Mobile, service.Gateway.Otps[refNo][0]);
        }

        [Fact]
        public void OtpValidationRefusesAWrongOtpAndAcceptsTheRightOne()
        {
            string refNo = (string)GenerateOtp().SelectToken("responseString.refNo");

            JObject wrong = ValidateOtp(refNo, "wrong");
            Assert.Equal("FAILED", (string)wrong.SelectToken("responseString.statusCode"));
            Assert.Null((string)wrong["jwtToken"]);

            JObject right = ValidateOtp(refNo, service.Gateway.Otps[refNo][1]);
            Assert.Equal("SUCCESS", (string)right.SelectToken("responseString.statusCode"));
            Assert.NotEmpty((string)right["jwtToken"]);
        }

        [Fact]
        public void CustomerInfoAnswersTheCustomerOfTheDataFileOrTheRefusal()
        {
            string refNo = (string)GenerateOtp().SelectToken("responseString.refNo");
            string token = (string)ValidateOtp(refNo, service.Gateway.Otps[refNo][1])["jwtToken"];
            Func<string, JObject> customer = id => Post("CustomerInfo", "{\"AccountServiceRequest\":{\"customerId\":\"" + id + "\"},\"jwtToken\":\"" + token + "\"}");

            Assert.Equal("Asha Menon", (string)customer("10000001").SelectToken("responseString.name"));
            Assert.Equal("Unknown customer", (string)customer("99999999").SelectToken("status.replyText"));
        }

        [Fact]
        public void EachJobAnswersTheErrorJsonWhenTheGatewayRefuses()
        {
            service.Gateway.Stop();
            var keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair otherKey = keys.GenerateKeyPair();
            var otherClient = new X509V3CertificateGenerator();
            otherClient.SetSerialNumber(BigInteger.One);
            otherClient.SetIssuerDN(new X509Name("CN=another client"));
            otherClient.SetSubjectDN(new X509Name("CN=another client"));
            otherClient.SetNotBefore(DateTime.UtcNow);
            otherClient.SetNotAfter(DateTime.UtcNow.AddDays(1));
            otherClient.SetPublicKey(otherKey.Public);
            byte[] otherCertificate = otherClient.Generate(new Asn1SignatureFactory("SHA256WithRSA", otherKey.Private)).GetEncoded();
            Gateway.Gateway refusing = service.StartGateway(new X509Certificate2(otherCertificate));
            try
            {
                Assert.Equal("FAILURE", (string)GenerateOtp().SelectToken("responseString.errorMsg"));
                Assert.Equal("FAILURE", (string)ValidateOtp("1", "1").SelectToken("responseString.errorMsg"));
                Assert.Equal("FAILURE", (string)Post("CustomerInfo", "{\"AccountServiceRequest\":{\"customerId\":\"10000001\"}}").SelectToken("responseString.errorMsg"));
            }
            finally
            {
                refusing.Stop();
                service.Gateway = service.StartGateway(new X509Certificate2("stubs/keys/client.crt"));
            }
        }

        [Fact]
        public void JwsSignatureHoldsOnlyForTheSignedPayload()
        {
            string[] jws = JWSGenerator.GenerateJWS("{\"refNo\":\"1\"}", ConfigurationManager.AppSettings["ClientCertificatePath"]).Split('.');
            var pem = new StringWriter();
            new PemWriter(pem).WriteObject(DotNetUtilities.GetRsaPublicKey(new X509Certificate2("stubs/keys/client.crt").GetRSAPublicKey()));

            Assert.True(JWSVerifier.VerifyJWSSignature(jws[0], jws[1], jws[2], pem.ToString()));
            Assert.False(JWSVerifier.VerifyJWSSignature(jws[0], jws[1] + "x", jws[2], pem.ToString()));
        }
    }
}
