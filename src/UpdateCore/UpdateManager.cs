/*
 * Wraps one native manager handle, created from the two paths after DllBase.GetNativeWindowPath
 * converts them and released by Dispose; UpdateProcess.Setup reads the internal Handle to bind a
 * process to it.
 */
using System;

namespace UpdateCore
{
    /// <summary>
    /// One native update manager: the folder (the "disk") an update is read from and the folder it
    /// is written to.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        public static class UpdateWorkData
        {
            /// <summary>
            /// Setup casts the mode to int, so Install goes to the native side as 0 and Update as
            /// 1.
            /// </summary>
            public enum UpdateMode
            {
                Install,
                Update,
            }
        }

        internal IntPtr Handle { get; private set; }

        public UpdateManager(string sourcePath, string targetPath)
        {
            Handle = UpdateCore.DllImport.UpdateManager.DLL_UpdateCore_UpdateManager_Create(DllBase.GetNativeWindowPath(sourcePath), DllBase.GetNativeWindowPath(targetPath));
        }

        public string LastErrorText
        {
            get
            {
                // The text lands in the buffer the other text getters share, so it is copied out
                // with ToString right away.
                UpdateCore.DllImport.UpdateManager.DLL_UpdateCore_UpdateManager_GetLastErrorText(Handle, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
                return DllBase.tmpStringBuilder.ToString();
            }
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                UpdateCore.DllImport.UpdateManager.DLL_UpdateCore_UpdateManager_Destroy(Handle);
                // Zeroing makes a second Dispose a no-op.
                Handle = IntPtr.Zero;
            }
        }
    }
}
