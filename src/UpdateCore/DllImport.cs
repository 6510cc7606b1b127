/*
 * Declares the entry points of the native update core, grouped by what they act on: localization,
 * the update manager and the update process. Managers and processes exist only as opaque IntPtr
 * handles, made by their Create function and released by Destroy, and every other call in those
 * two groups takes such a handle. Strings cross as UTF-16 because of CharSet.Unicode, and every
 * bool, returned or passed, is marshalled as a single byte. The wrappers in UpdateManager and
 * UpdateProcess pass one shared StringBuilder with a size of its Capacity plus one.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UpdateCore
{
    /// <summary>
    /// P/Invoke declarations of the native update core. Text results are written into a
    /// StringBuilder whose size in characters, NUL included, follows it.
    /// </summary>
    public static class DllImport
    {
        /// <summary>
        /// Language values cross as plain ints, and GetLanguageIndex, GetLanguageName and GetText
        /// take such a value rather than a handle.
        /// </summary>
        public static class Localize
        {
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_Localize_SetCurrentLanguageFromUserUILanguage();

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_Localize_SetCurrentLanguage(int language);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern int DLL_UpdateCore_Localize_GetLanguageFromLanguageID(int langId);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern int DLL_UpdateCore_Localize_GetLanguageFromLanguageCode(string langCode);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern int DLL_UpdateCore_Localize_GetUserDefaultUILanguageID();

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern int DLL_UpdateCore_Localize_GetLanguageIndex(int language);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern int DLL_UpdateCore_Localize_GetCurrentLanguage();

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_Localize_GetLanguageName(int language, StringBuilder text, int textSize);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_Localize_GetText(string itemName, int language, StringBuilder text, int textSize);
        }

        /// <summary>
        /// Create returns the handle that UpdateManager keeps. Destroy must get each handle once,
        /// which UpdateManager.Dispose ensures by zeroing the handle afterwards.
        /// </summary>
        public static class UpdateManager
        {
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern IntPtr DLL_UpdateCore_UpdateManager_Create(string sourcePath, string targetPath);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateManager_Destroy(IntPtr manager);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateManager_GetLastErrorText(IntPtr manager, StringBuilder text, int textSize);
        }

        /// <summary>
        /// Create takes no arguments; a process is tied to a manager only later, by Setup, which
        /// receives both handles and the mode as an int.
        /// </summary>
        public static class UpdateProcess
        {
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern IntPtr DLL_UpdateCore_UpdateProcess_Create();

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_Destroy(IntPtr process);

            /// <summary>
            /// I1 matches a one-byte native bool, whereas the default marshalling for bool is a
            /// four-byte value.
            /// </summary>
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_Setup(IntPtr process, IntPtr manager, int updateMode);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_Start(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_IsProcessing(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_GetStateText(IntPtr process, StringBuilder text, int textSize);

            /// <summary>
            /// Progress comes back as a double; the example program prints it followed by a percent
            /// sign.
            /// </summary>
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern double DLL_UpdateCore_UpdateProcess_GetProgressValue(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_SetRequestCancelProcess(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_IsWaitingDiskChange(IntPtr process, StringBuilder uri, int uriSize);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_SetRequestDiskChangeCheck(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_IsSuspendProcesses(IntPtr process);

            /// <summary>
            /// The parameter gets the same one-byte marshalling as the bool returns, so true and
            /// false reach the native side as 1 and 0.
            /// </summary>
            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_SetSuspendProcess(IntPtr process, [MarshalAs(UnmanagedType.I1)] bool suspend);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.I1)]
            public static extern bool DLL_UpdateCore_UpdateProcess_IsProcessError(IntPtr process);

            [DllImport(DllBase.dllName, CharSet = CharSet.Unicode)]
            public static extern void DLL_UpdateCore_UpdateProcess_GetLastErrorText(IntPtr process, StringBuilder text, int textSize);
        }
    }
}
