using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LantaRix.VirtualCamera.Shared;

/// <summary>Verifies Authenticode/WinVerifyTrust and the pinned publisher subject fragment.</summary>
public static class AuthenticodeVerifier
{
    private const string TrustedPublisherSubjectFragment = "CM-LorvaLio";
    private static readonly Guid ActionGenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
    private static readonly IntPtr InvalidHandleValue = new(-1);
    private const uint WtdUiNone = 2;
    private const uint WtdRevokeNone = 0;
    private const uint WtdChoiceFile = 1;
    private const uint WtdStateActionVerify = 1;
    private const uint WtdStateActionClose = 2;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WINTRUST_DATA
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
        public IntPtr pSignatureSettings;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WINTRUST_FILE_INFO
    {
        public uint cbStruct;
        public string pszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

    /// <summary>
    /// First asks Windows whether the Authenticode signature is valid (without revocation checks).
    /// We then confirm the same file's signing certificate carries the pinned subject.
    /// </summary>
    public static bool IsTrusted(string path)
    {
        // Revocation is not checked, so a signature can pass after its certificate has been
        // revoked.
        if (!SignatureIsTrustedByWinVerifyTrust(path))
            return false;

        // Run the publisher check only after WinVerifyTrust succeeds, so the subject is read from
        // a signature Windows already accepted.
        try
        {
            using X509Certificate2 certificate = new(X509Certificate.CreateFromSignedFile(path));
            // CreateFromSignedFile throws CryptographicException when the file has no readable
            // signature, and that is reported as untrusted.
            return IsTrustedSubject(certificate.Subject);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    /// <summary>
    /// True when a common name (CN) of the distinguished name equals the pinned publisher name,
    /// ordinal and case-sensitive; the name anywhere else in the subject does not count. A subject
    /// that does not parse throws CryptographicException.
    /// </summary>
    public static bool IsTrustedSubject(string subjectDistinguishedName)
        => new X500DistinguishedName(subjectDistinguishedName).EnumerateRelativeDistinguishedNames().Any(name =>
            !name.HasMultipleElements
            && name.GetSingleElementType().Value == "2.5.4.3"
            && name.GetSingleElementValue() == TrustedPublisherSubjectFragment);

    private static bool SignatureIsTrustedByWinVerifyTrust(string path)
    {
        WINTRUST_FILE_INFO fileInfo = new()
        {
            cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
            pszFilePath = path,
            hFile = IntPtr.Zero,
            pgKnownSubject = IntPtr.Zero,
        };

        // The file info has to live in unmanaged memory because WINTRUST_DATA carries it only as a
        // pointer in pFile.
        IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
            WINTRUST_DATA data = new()
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                pPolicyCallbackData = IntPtr.Zero,
                pSIPClientData = IntPtr.Zero,
                dwUIChoice = WtdUiNone,
                fdwRevocationChecks = WtdRevokeNone,
                dwUnionChoice = WtdChoiceFile,
                pFile = fileInfoPtr,
                dwStateAction = WtdStateActionVerify,
                hWVTStateData = IntPtr.Zero,
                pwszURLReference = IntPtr.Zero,
                dwProvFlags = 0,
                dwUIContext = 0,
                pSignatureSettings = IntPtr.Zero,
            };

            Guid action = ActionGenericVerifyV2;
            // WinVerifyTrust returns 0 only when the signature verifies; any other value, warnings
            // included, counts as untrusted.
            bool trusted = WinVerifyTrust(InvalidHandleValue, ref action, ref data) == 0;
            // The verify call can leave state in hWVTStateData, and the close action releases it.
            // It reuses the same data, so hWVTStateData must not be cleared between the two calls.
            data.dwStateAction = WtdStateActionClose;
            WinVerifyTrust(InvalidHandleValue, ref action, ref data);
            return trusted;
        }
        finally
        {
            // Free this only after the close call, because both calls read pFile. The path string
            // that StructureToPtr copied into unmanaged memory is released first.
            Marshal.DestroyStructure<WINTRUST_FILE_INFO>(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }
}
