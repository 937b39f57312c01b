// Stands in for PushSharp's ApnsConfiguration (the APNs server and client certificate of a broker).
using System.Security.Cryptography.X509Certificates;

namespace PushSharp.Apple
{
    public class ApnsConfiguration
    {
        public enum ApnsServerEnvironment
        {
            Sandbox,
            Production
        }

        public ApnsConfiguration(ApnsServerEnvironment serverEnvironment, byte[] certificateData, string certificateFilePwd, bool validateIsApnsCertificate)
        {
            ServerEnvironment = serverEnvironment;
            Host = serverEnvironment == ApnsServerEnvironment.Production ? "gateway.push.apple.com" : "gateway.sandbox.push.apple.com";
            Port = 2195;
            // As in PushSharp, a certificate that can't be opened with its password fails here.
            Certificate = X509CertificateLoader.LoadPkcs12(certificateData, certificateFilePwd);
            if (validateIsApnsCertificate && !Certificate.Subject.Contains("Apple Push Services") && !Certificate.Subject.Contains("Apple Development IOS Push Services") && !Certificate.Subject.Contains("Apple Production IOS Push Services"))
                throw new ArgumentOutOfRangeException(nameof(certificateData), "Your Certificate does not appear to be an APNS certificate");
        }

        public ApnsServerEnvironment ServerEnvironment { get; }

        public string Host { get; }

        public int Port { get; }

        public X509Certificate2 Certificate { get; }
    }
}
