/*
 * Stand-in for the WixToolset.Dtf.WindowsInstaller package: the Windows Installer constants that
 * the bundle uses, with the values of msi.h (INSTALLUILEVEL, INSTALLLOGMODE, INSTALLMESSAGE).
 */
using System;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum InstallUIOptions
    {
        Silent = 2
    }

    [Flags]
    public enum InstallLogModes
    {
        FatalExit = 1 << 0,
        Error = 1 << 1,
        Info = 1 << 4,
        ActionData = 1 << 9,
        // Log only; for an external handler the same bit selects progress messages.
        PropertyDump = 1 << 10,
        Progress = 1 << 10,
        ExtraDebug = 1 << 13
    }

    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        ActionStart = 0x08000000,
        ActionData = 0x09000000,
        Progress = 0x0A000000,
        Terminate = 0x0D000000,
        InstallEnd = 0x1B000000
    }

    // Button, icon and default button bits of a message type, handed on as they come.
    public enum MessageButtons { }

    public enum MessageIcon { }

    public enum MessageDefaultButton { }

    public enum MessageResult
    {
        Error = -1,
        OK = 1
    }
}
