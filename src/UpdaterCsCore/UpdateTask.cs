/*
 * Runs one native update process from start to end. It calls Setup and then Start, and if either
 * fails it reports the error through onErrorCallback and cancels cts. After a successful start, a
 * thread-pool loop polls the process while it is processing: it pushes state text and progress to
 * the callbacks, passes cancellation and disk-change requests to the process, and keeps the
 * process suspended while onIsCallDialog returns true. When the loop ends, the final state is
 * reported and any process error goes to onErrorCallback, followed by cancelling cts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static UpdateCore.DllImport;
using static UpdateCore.UpdateManager;

namespace UpdaterCsCore
{
    public class UpdateTask
    {
        public static async Task UpdateProcess(
            UpdateCore.UpdateManager updateManager,
            UpdateWorkData.UpdateMode updateMode,
            System.Threading.CancellationTokenSource cts,
            Func<bool> onIsCallDialog,
            Action<string, bool> onUpdateStateText,
            Action<double, bool> onUpdateProgressValue,
            Action<string> onDiskChange,
            Action<string> onErrorCallback
            )
        {
            using (var process = new UpdateCore.UpdateProcess())
            {
                if (!process.Setup(updateManager, updateMode))
                {
                    // On a failed Setup the reason is taken from the manager, not the process. It
                    // is read before Dispose so the text is still there.
                    var errorText = updateManager.LastErrorText;
                    process.Dispose();

                    if (string.IsNullOrEmpty(errorText))
                    {
                        errorText = "UpdateProcess Setup unknown error.";
                    }
                    onErrorCallback(errorText);
                    // Cancelling cts tells the caller that the update was stopped. The
                    // null-conditional allows a caller with no token source.
                    cts?.Cancel();
                    return;
                }

                if (!process.Start())
                {
                    var errorText = process.LastErrorText;
                    process.Dispose();

                    if (string.IsNullOrEmpty(errorText))
                    {
                        errorText = "UpdateProcess Start unknown error.";
                    }
                    onErrorCallback(errorText);
                    cts?.Cancel();
                    return;
                }

                // Every callback in the loop runs on a thread-pool thread, not the caller's
                // thread.
                await Task.Run(() =>
                {
                    while (process.IsProcessing)
                    {
                        onUpdateStateText(process.StateText, true);
                        onUpdateProgressValue(process.ProgressValue, true);

                        if (cts != null)
                        {
                            if (cts.IsCancellationRequested)
                            {
                                // Cancellation is passed on every pass while it is requested,
                                // without breaking out. The loop still ends only once the process
                                // reports that it is no longer processing.
                                process.SetRequestCancelProcess();
                            }
                        }

                        if (onDiskChange != null)
                        {
                            // The disk-change handler runs only if cts is present and not
                            // cancelled. The process is asked to check the disk again only if no
                            // cancellation arrived while the handler was running.
                            if (process.IsWaitingDiskChange(out var uri))
                            {
                                if (cts != null && !cts.IsCancellationRequested)
                                {
                                    onDiskChange(uri);

                                    if (cts != null && !cts.IsCancellationRequested)
                                    {
                                        process.SetRequestDiskChangeCheck();
                                    }
                                }
                            }
                        }

                        {
                            // onIsCallDialog is called on every pass with no null check, so a
                            // caller must always supply it. SetSuspendProcess is called only when
                            // the wanted state differs from the current one.
                            bool isCallDialog = onIsCallDialog();
                            if (isCallDialog != process.IsSuspendProcesses)
                            {
                                process.SetSuspendProcess(isCallDialog);
                            }
                        }
                    }

                    // The process can end between two passes, so its last state and progress are
                    // reported once more.
                    onUpdateStateText(process.StateText, true);
                    onUpdateProgressValue(process.ProgressValue, true);

                    {
                        // The error text is read before Dispose, and only when the process flags
                        // an error. A finished run with no error calls neither onErrorCallback nor
                        // Cancel.
                        string errorText = null;
                        if (process.IsProcessError)
                        {
                            errorText = process.LastErrorText;
                        }

                        process.Dispose();

                        if (!string.IsNullOrEmpty(errorText))
                        {
                            onErrorCallback(errorText);
                            cts?.Cancel();
                        }
                    }
                });
            }
        }
    }
}
