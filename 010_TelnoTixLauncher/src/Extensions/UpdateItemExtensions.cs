/*
 * Checks that an update's executable carries an Authenticode signature from the expected signer
 * and that Windows trusts it. IsExecutableSigned reads the signer certificate and compares its
 * subject. IsSignatureTrusted then marshals the file path into the structures WinVerifyTrust
 * expects and calls it without UI. Any exception, including one for an unsigned file, is logged
 * and gives false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using TelnoTix.Launcher.WebRequest;
using Serilog;

namespace TelnoTix.Launcher.Extensions;

public static class UpdateItemExtensions
{
    private static readonly ILogger _logger = Log.ForContext(typeof(UpdateItem));
    // WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy (the signature over the file and its trust chain).
    private static readonly Guid _genericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    public static bool IsExecutableSigned(this UpdateItem updateItem)
    {
        try
        {
            // CreateFromSignedFile throws for a file without a signature, which lands in the catch
            // below.
            X509Certificate2 certificate = new(X509Certificate.CreateFromSignedFile(updateItem.FullExecutablePath));
            // The signer's subject alone proves nothing: the signature must also be valid and trusted.
            return certificate.Subject.Contains("3D TelnoTix") && IsSignatureTrusted(updateItem.FullExecutablePath);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Failed to verify executable signature.");
            return false;
        }
    }

    private static bool IsSignatureTrusted(string filePath)
    {
        // StructSize tells WinVerifyTrust which structure version it received; CharSet.Unicode
        // marshals FilePath as a wide string.
        var fileInfo = new WinTrustFileInfo { StructSize = (uint)Marshal.SizeOf<WinTrustFileInfo>(), FilePath = filePath };
        // WinTrustData holds only a pointer to the file info, so the struct is copied into
        // unmanaged memory that stays valid for the whole call.
        var fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WinTrustFileInfo>());
        Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
        try
        {
            // Fields left unset stay zero, so no revocation check and no state action are
            // requested.
            var data = new WinTrustData
            {
                StructSize = (uint)Marshal.SizeOf<WinTrustData>(),
                UiChoice = 2, // WTD_UI_NONE
                UnionChoice = 1, // WTD_CHOICE_FILE
                FileInfo = fileInfoPointer
            };
            // INVALID_HANDLE_VALUE: no interactive user; 0 means the signature is valid and trusted.
            return WinVerifyTrust(new IntPtr(-1), _genericVerifyV2, ref data) == 0;
        }
        finally
        {
            // DestroyStructure frees the marshaled path string before FreeHGlobal releases the
            // block itself; swapping them would leak the string.
            Marshal.DestroyStructure<WinTrustFileInfo>(fileInfoPointer);
            Marshal.FreeHGlobal(fileInfoPointer);
        }
    }

    /// <summary>
    /// ExactSpelling binds to the export by exactly this name, and LPStruct passes the Guid by
    /// pointer as the native function expects.
    /// </summary>
    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

    // WINTRUST_FILE_INFO
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WinTrustFileInfo
    {
        public uint StructSize;
        public string FilePath;
        public IntPtr File;
        public IntPtr KnownSubject;
    }

    // WINTRUST_DATA
    [StructLayout(LayoutKind.Sequential)]
    private struct WinTrustData
    {
        /// <summary>
        /// Field order and widths must match the native layout exactly, because the struct is
        /// passed by reference to native code.
        /// </summary>
        public uint StructSize;
        public IntPtr PolicyCallbackData;
        public IntPtr SipClientData;
        public uint UiChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public IntPtr FileInfo;
        public uint StateAction;
        public IntPtr StateData;
        public IntPtr UrlReference;
        public uint ProvFlags;
        public uint UiContext;
        public IntPtr SignatureSettings;
    }
}
