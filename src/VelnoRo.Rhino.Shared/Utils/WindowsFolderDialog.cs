/*
 * Shows the shell's browse-for-folder dialog through P/Invoke and turns the returned item ID list
 * into a file system path, freeing that list with the COM task allocator afterwards. Null is
 * returned both on cancel and when the chosen item has no file system path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VelnoRo.Rhino.Utils
{
    /// <summary>
    /// Native Win32 folder picker.
    /// </summary>
    internal static class WindowsFolderDialog
    {
        private const uint BIF_RETURNONLYFSDIRS = 0x0001;
        private const uint BIF_EDITBOX = 0x0010;
        private const uint BIF_NEWDIALOGSTYLE = 0x0040;

        /// <summary>
        /// Field order and Unicode marshalling must match the native structure, because it is
        /// passed by reference and read by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public string pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        /// <summary>
        /// Show the native Windows folder picker. Returns the selected path,
        /// or null if the user cancelled.
        /// </summary>
        /// <param name="owner">HWND of the parent window, or IntPtr.Zero.</param>
        /// <param name="title">Title shown in the dialog.</param>
        public static string Show(IntPtr owner, string title)
        {
            var bi = new BROWSEINFO
            {
                hwndOwner = owner,
                pszDisplayName = new string('\0', 260),
                lpszTitle = title,
                ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE | BIF_EDITBOX
            };

            var itemIdList = SHBrowseForFolder(ref bi);
            // The shell returns zero on cancel, so nothing was allocated and nothing needs
            // freeing.
            if (itemIdList == IntPtr.Zero) return null;

            try
            {
                var path = new StringBuilder(260);
                // SHGetPathFromIDList returns false for virtual items such as shell namespaces
                // that have no file system path, which also yields null.
                return SHGetPathFromIDList(itemIdList, path) ? path.ToString() : null;
            }
            finally
            {
                // Runs in finally so the ID list is freed even if the path conversion throws.
                Marshal.FreeCoTaskMem(itemIdList);
            }
        }
    }
}
