/*
 * Sets up the fingerprint SDK once per process. Initialize turns on trial licensing, requests each
 * listed component through ObtainComponents, then caches a single App instance. BiometricClient
 * calls Initialize first and only then builds the shared finger-only client, so licensing always
 * comes before the client exists. Later calls reuse both cached objects.
 */
using Neurotec.Biometrics.Client;
using Neurotec.Biometrics;
using Neurotec.Licensing;
using System;

namespace Miratix.Biometric
{
    public sealed class App
    {
        private static App _App;
        public NBiometricClient _NbiometricClient;
        public static NBiometricClient BiometricClient
        {
            get
            {
                App biometricClient = Initialize();

                // The client is built only on the first access. Every later caller gets this same
                // configured instance.
                if (object.ReferenceEquals(biometricClient._NbiometricClient, null))
                {
                    biometricClient._NbiometricClient = new NBiometricClient();
                    biometricClient._NbiometricClient.UseDeviceManager = true;
                    biometricClient._NbiometricClient.BiometricTypes = NBiometricType.Finger;
                    biometricClient._NbiometricClient.Initialize();
                }
                return biometricClient._NbiometricClient;
            }
        }

        private App()
        {
        }

        public static App Initialize()
        {
            // Licensing runs only while _App is still null. After that, calls return the cached
            // instance without requesting components again.
            if (_App == null)
            {
                NLicenseManager.TrialMode = true;
                Console.WriteLine("Trial mode: {0}", NLicenseManager.TrialMode);
                string[] components = new string[] { "Biometrics.FingerExtraction", "Biometrics.FingerMatching", "Devices.FingerScanners", "Images.WSQ", "Biometrics.FingerSegmentation", "Biometrics.FingerQualityAssessmentBase" };
                foreach (var c in components)
                {
                    NLicense.ObtainComponents("/local", 5000, c);
                }
                _App = new App();
            }
            return _App;
        }

    }
}
