// Sustituto simple del SDK Neurotec (no servido): sólo los miembros que llama Miratix.Biometric.
// Las licencias se piden a un servidor de licencias que no existe aquí: NLicense.ObtainComponents siempre rechaza,
// y sin componentes activados el cliente biométrico no extrae ni compara huellas (lanza, como el SDK sin licencia).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Neurotec.Biometrics;
using Neurotec.Images;

namespace Neurotec.Licensing
{
    public static class NLicenseManager
    {
        public static bool TrialMode { get; set; }
    }

    public static class NLicense
    {
        /// <summary>
        /// Pide los componentes al servidor de licencias: siempre rechaza.
        /// </summary>
        public static bool ObtainComponents(string address, int port, string components)
        {
            return false;
        }
    }
}

namespace Neurotec.Images
{
    public class NImage
    {
        private NImage() { }

        public static NImage FromBitmap(Bitmap bitmap)
        {
            return new NImage();
        }
    }
}

namespace Neurotec.Biometrics
{
    [Flags]
    public enum NBiometricType
    {
        None = 0,
        Finger = 8
    }

    public enum NBiometricStatus
    {
        None = 0,
        Ok = 1
    }

    public class NFinger
    {
        public NImage Image { get; set; }
    }

    public class NMatchingResult
    {
        public int Score { get; internal set; }
    }

    public class NBuffer
    {
        private readonly byte[] data;

        internal NBuffer(byte[] data)
        {
            this.data = data;
        }

        public byte[] ToArray()
        {
            return (byte[])this.data.Clone();
        }
    }

    public class NSubject
    {
        internal byte[] Template = new byte[0];

        public List<NFinger> Fingers { get; } = new List<NFinger>();

        public List<NMatchingResult> MatchingResults { get; } = new List<NMatchingResult>();

        public NBuffer GetTemplateBuffer()
        {
            return new NBuffer(this.Template);
        }

        public static NSubject FromMemory(byte[] buffer)
        {
            return new NSubject { Template = (byte[])buffer.Clone() };
        }
    }
}

namespace Neurotec.Biometrics.Client
{
    public class NBiometricClient
    {
        public bool UseDeviceManager { get; set; }

        public NBiometricType BiometricTypes { get; set; }

        public void Initialize() { }

        public NBiometricStatus CreateTemplate(NSubject subject)
        {
            throw new InvalidOperationException("Componente no activado: Biometrics.FingerExtraction (sin licencia).");
        }

        public NBiometricStatus Verify(NSubject reference, NSubject candidate)
        {
            throw new InvalidOperationException("Componente no activado: Biometrics.FingerMatching (sin licencia).");
        }
    }
}
