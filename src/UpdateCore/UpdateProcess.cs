/*
 * Wraps one native process handle, made as soon as the object is constructed. A caller binds it to
 * a manager and a mode with Setup, starts it with Start, then reads its state through the getters
 * and steers it with the request and suspend setters. Each getter makes one fresh native call. The
 * text getters share DllBase.tmpStringBuilder with UpdateManager, so each returns a new string
 * taken from the buffer right after the native call fills it.
 */
using System;
using static UpdateCore.UpdateManager;

namespace UpdateCore
{
    /// <summary>
    /// One native update process: copies a manager's source into its target on a native worker
    /// thread, and is polled for its state.
    /// </summary>
    public class UpdateProcess : IDisposable
    {
        private IntPtr handle = UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_Create();

        public bool Setup(UpdateManager updateManager, UpdateWorkData.UpdateMode updateMode)
        {
            // Passes the manager's current handle, which is IntPtr.Zero if that manager was
            // already disposed.
            return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_Setup(handle, updateManager.Handle, (int)updateMode);
        }

        public bool Start()
        {
            return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_Start(handle);
        }

        public bool IsProcessing
        {
            get { return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_IsProcessing(handle); }
        }

        public string StateText
        {
            get
            {
                UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_GetStateText(handle, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
                return DllBase.tmpStringBuilder.ToString();
            }
        }

        public double ProgressValue
        {
            get { return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_GetProgressValue(handle); }
        }

        public void SetRequestCancelProcess()
        {
            UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_SetRequestCancelProcess(handle);
        }

        public bool IsWaitingDiskChange(out string uri)
        {
            // The buffer is read whether or not a disk is awaited, so uri holds whatever the
            // native call wrote even when the result is false.
            var result = UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_IsWaitingDiskChange(handle, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
            uri = DllBase.tmpStringBuilder.ToString();
            return result;
        }

        public void SetRequestDiskChangeCheck()
        {
            UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_SetRequestDiskChangeCheck(handle);
        }

        public bool IsSuspendProcesses
        {
            get { return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_IsSuspendProcesses(handle); }
        }

        public void SetSuspendProcess(bool suspend)
        {
            UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_SetSuspendProcess(handle, suspend);
        }

        public bool IsProcessError
        {
            get { return UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_IsProcessError(handle); }
        }

        public string LastErrorText
        {
            get
            {
                UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_GetLastErrorText(handle, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
                return DllBase.tmpStringBuilder.ToString();
            }
        }

        public void Dispose()
        {
            // Each handle is destroyed once; afterwards handle is zero, and any later call on this
            // object passes IntPtr.Zero to the native side.
            if (handle != IntPtr.Zero)
            {
                UpdateCore.DllImport.UpdateProcess.DLL_UpdateCore_UpdateProcess_Destroy(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
