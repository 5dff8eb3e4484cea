/*
 * Stand-in for the WixToolset.Dtf.WindowsInstaller package: the calls the bundle makes into
 * Windows Installer, through msi.dll. Windows Installer is a Windows service; elsewhere these
 * calls fail with DllNotFoundException.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace WixToolset.Dtf.WindowsInstaller
{
    public delegate MessageResult ExternalUIRecordHandler(InstallMessage messageType, Record messageRecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);

    public static class Installer
    {
        // Held here so that the installer can call it for as long as it is registered.
        private static NativeMethods.UIRecordHandler _uiHandler;

        /// <summary>
        /// This returns nothing, whereas the WiX library returns the previous UI level that
        /// MsiSetInternalUI reports.
        /// </summary>
        public static void SetInternalUI(InstallUIOptions uiOptions)
        {
            NativeMethods.MsiSetInternalUI((int)uiOptions, IntPtr.Zero);
        }

        /// <summary>
        /// This returns nothing, whereas the WiX library returns the handler that was registered
        /// before.
        /// </summary>
        public static void SetExternalUI(ExternalUIRecordHandler handler, InstallLogModes messageFilter)
        {
            _uiHandler = (context, messageType, recordHandle) => (int)handler(
                (InstallMessage)(messageType & 0x7F000000),
                recordHandle == 0 ? null : new Record(recordHandle),
                (MessageButtons)(messageType & 0x0F),
                (MessageIcon)(messageType & 0xF0),
                (MessageDefaultButton)(messageType & 0xF00));
            Check(NativeMethods.MsiSetExternalUIRecord(_uiHandler, (int)messageFilter, IntPtr.Zero, IntPtr.Zero));
        }

        public static void EnableLog(InstallLogModes logModes, string logFile)
        {
            Check(NativeMethods.MsiEnableLog((int)logModes, logFile, 0));
        }

        public static void InstallProduct(string packagePath, string commandLine)
        {
            Check(NativeMethods.MsiInstallProduct(packagePath, commandLine));
        }

        internal static void Check(int errorCode)
        {
            if (errorCode != 0)
                throw new InstallerException(errorCode);
        }
    }

    public class InstallerException : Exception
    {
        public InstallerException(int errorCode) : base(new Win32Exception(errorCode).Message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    // A record that the installer hands to the external UI handler; the installer owns its handle.
    public class Record
    {
        private readonly int _handle;

        internal Record(int handle)
        {
            _handle = handle;
        }

        public int FieldCount => NativeMethods.MsiRecordGetFieldCount(_handle);

        public int GetInteger(int field) => NativeMethods.MsiRecordGetInteger(_handle, field);
    }

    public class ProductInstallation
    {
        private const int ERROR_NO_MORE_ITEMS = 259;

        public string ProductName { get; private set; }

        public Version ProductVersion { get; private set; }

        public static System.Collections.Generic.IEnumerable<ProductInstallation> AllProducts
        {
            get
            {
                var productCode = new StringBuilder(39);
                for (int i = 0; ; i++)
                {
                    int result = NativeMethods.MsiEnumProducts(i, productCode);
                    if (result == ERROR_NO_MORE_ITEMS)
                        yield break;
                    Installer.Check(result);

                    Version.TryParse(GetInfo(productCode.ToString(), "VersionString"), out var version);
                    yield return new ProductInstallation
                    {
                        ProductName = GetInfo(productCode.ToString(), "InstalledProductName"),
                        ProductVersion = version
                    };
                }
            }
        }

        /// <summary>
        /// A value of 256 characters or more, or any failing call, gives null here, whereas the WiX
        /// library retries with a larger buffer on ERROR_MORE_DATA.
        /// </summary>
        private static string GetInfo(string productCode, string property)
        {
            var buffer = new StringBuilder(256);
            int length = buffer.Capacity;
            return NativeMethods.MsiGetProductInfo(productCode, property, buffer, ref length) == 0 ? buffer.ToString() : null;
        }
    }

    internal static class NativeMethods
    {
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        internal delegate int UIRecordHandler(IntPtr context, int messageType, int recordHandle);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiSetInternalUI(int uiLevel, IntPtr window);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiSetExternalUIRecord(UIRecordHandler handler, int messageFilter, IntPtr context, IntPtr previousHandler);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiEnableLog(int logMode, string logFile, int logAttributes);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiInstallProduct(string packagePath, string commandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiRecordGetFieldCount(int record);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiRecordGetInteger(int record, int field);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiEnumProducts(int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern int MsiGetProductInfo(string product, string property, StringBuilder value, ref int valueLength);
    }
}
