// Stands in for PushSharp.Apple's ApnsConfiguration (the APNs environment and the client certificate).
using System;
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

        const string APNS_SANDBOX_HOST = "gateway.sandbox.push.apple.com";
        const string APNS_PRODUCTION_HOST = "gateway.push.apple.com";
        const int APNS_PORT = 2195;

        public ApnsConfiguration(ApnsServerEnvironment serverEnvironment, byte[] certificateData, string certificateFilePwd, bool validateIsApnsCertificate)
        {
            ServerEnvironment = serverEnvironment;
            Host = serverEnvironment == ApnsServerEnvironment.Production ? APNS_PRODUCTION_HOST : APNS_SANDBOX_HOST;
            Port = APNS_PORT;
            // the certificate is read as PushSharp reads it: a bad file or password throws here
            Certificate = X509CertificateLoader.LoadPkcs12(certificateData, certificateFilePwd);
        }

        public ApnsServerEnvironment ServerEnvironment { get; private set; }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public X509Certificate2 Certificate { get; private set; }
    }
}
