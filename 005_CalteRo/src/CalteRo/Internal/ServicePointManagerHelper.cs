/*
 * Installs a process-wide server certificate validation callback on ServicePointManager the first
 * time this type is used. Calling the empty ApplyCertificateValidationPolicies is enough to run
 * that static constructor. The callback accepts a certificate when there are no policy errors, or
 * in every case when the SuppressServerCertificateValidationErrors setting is true. It logs the
 * first failure it sees.
 */
using Tallerel.Configuration;
using Tallerel;
using System.Net;
using System.Net.Security;

namespace CalteRo.Internal
{
  static class ServicePointManagerHelper
  {
    static ServicePointManagerHelper()
    {
      bool certificatePolicyErrorsLogged = false;
      var suppressServerCertificateValidationErrors = AppConfiguration.GetSetting("SuppressServerCertificateValidationErrors", false);

      var locker = new object();

      ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback((sender, certificate, chain, errors) =>
      {
        if (errors != System.Net.Security.SslPolicyErrors.None)
        {
          // The flag is checked once outside and once inside the lock, so at most one failure is
          // logged across threads.
          if (certificatePolicyErrorsLogged == false)
          {
            lock (locker)
            {
              if (certificatePolicyErrorsLogged == false)
              {
                var errorMsg = errors.ToString();
                if (certificate != null)
                {
                  errorMsg = errorMsg + ": " + certificate.ToString(true);
                }

                Log.Info(UncategorizedLogEvents.Uncategorized_202, "There appears to be a problem with the server's certificate: " + errorMsg);
                certificatePolicyErrorsLogged = true;
              }
            }
          }
        }

        // Errors are logged whether or not they are suppressed.
        return suppressServerCertificateValidationErrors || errors == System.Net.Security.SslPolicyErrors.None;
      });
    }

    public static void ApplyCertificateValidationPolicies()
    {
    }
  }
}
