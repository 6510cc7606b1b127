/*
 * Runs one update job from the command line. The mode comes from -mode, the manager is built from
 * -source and -target, and UpdateTask.UpdateProcess drives the job through five callbacks. State
 * text is printed only when it changes, and progress is kept for one final line. A disk request
 * prompts on the console, and any reported error goes to stderr and sets the exit code to 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UpdateCore;
using UpdaterCsCore;
using static UpdateCore.UpdateManager;

namespace UpdateExample
{
    /// <summary>
    /// The calling program's part: runs one update job given on the command line and prints what
    /// it reports. Usage: -source folder -target folder [-mode Install|Update]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var mode = Utility.GetCommandLineParameter(args, "-mode");
            // A missing or empty -mode means Install. Otherwise the name is matched ignoring case,
            // so "update" works, and an unknown name makes Enum.Parse throw.
            var updateMode = string.IsNullOrEmpty(mode) ? UpdateWorkData.UpdateMode.Install : Enum.Parse<UpdateWorkData.UpdateMode>(mode, true);
            Localize.SetCurrentLanguageFromUserUILanguage();

            string lastStateText = string.Empty;
            double progressValue = 0;
            bool isError = false;
            using (var manager = new UpdateManager(Utility.GetCommandLineParameter(args, "-source"), Utility.GetCommandLineParameter(args, "-target")))
            using (var cts = new CancellationTokenSource())
            {
                await UpdateTask.UpdateProcess(manager, updateMode, cts, () => false,
                    (text, _) =>
                    {
                        if (!string.IsNullOrEmpty(text) && text != lastStateText)
                        {
                            Console.WriteLine(lastStateText = text);
                        }
                    },
                    (value, _) => progressValue = value,
                    uri =>
                    {
                        Console.WriteLine(string.Format(Localize.ConvertCStyleFormat(Localize.GetText("UpdateProcess_WaitingDisk")), uri));
                        // ReadLine returns null at end of input, so when nobody is left to answer,
                        // the job is cancelled instead of waiting.
                        if (Console.ReadLine() == null)
                        {
                            cts.Cancel();
                        }
                    },
                    text =>
                    {
                        isError = true;
                        Console.Error.WriteLine(text);
                    });
            }

            // Prints the last value reported, after the manager has been disposed, e.g. 100% after
            // a full run.
            Console.WriteLine($"{progressValue}%");
            return isError ? 1 : 0;
        }
    }
}
