/*
 * Creates a file or directory symbolic link by calling CreateSymbolicLinkW from kernel32 on
 * Windows NT and symlink from libc on other systems. A failure becomes an exception carrying the
 * system's error text: a Win32Exception on Windows, or an IOException holding the strerror message
 * elsewhere.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Fenlalio.CommonLibrary.Interop
{
    public static class Junctions
    {
        private const int SYMBOLIC_LINK_FLAG_DIRECTORY = 1;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateSymbolicLinkW")]
        private static extern bool CreateSymbolicLinkWindows(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

        [DllImport("libc", SetLastError = true, EntryPoint = "symlink")]
        private static extern int CreateSymbolicLinkUnix(string target, string linkPath);

        [DllImport("libc", EntryPoint = "strerror")]
        private static extern IntPtr GetUnixErrorMessage(int errorNumber);

        public static void CreateSymbolicLink(string linkPath, string targetPath, bool isDirectory)
        {
            // Only the Windows call uses isDirectory, as the directory flag; the libc symlink
            // takes no flag and puts the target before the link path.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                if (!CreateSymbolicLinkWindows(linkPath, targetPath, isDirectory ? SYMBOLIC_LINK_FLAG_DIRECTORY : 0))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            else if (CreateSymbolicLinkUnix(targetPath, linkPath) != 0)
            {
                // With SetLastError = true the runtime saves errno as soon as symlink returns, so
                // GetLastWin32Error reads it here before strerror turns it into text.
                int errorNumber = Marshal.GetLastWin32Error();
                throw new IOException(string.Format("Cannot create the symbolic link '{0}' to '{1}': {2}", linkPath, targetPath, Marshal.PtrToStringAnsi(GetUnixErrorMessage(errorNumber))));
            }
        }
    }
}
