/*
 * Runs whole update jobs against fresh temp folders through UpdateTask.UpdateProcess and checks
 * what the callbacks reported. Run clears the three text fields and wires each callback to store
 * its last value. Afterwards it records whether the job cancelled its token source, so each
 * assertion reads the outcome of the latest run. The tests cover a full install followed by an
 * update, a manager given an empty target, and a source folder that only appears once the disk
 * callback creates it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UpdateCore;
using Xunit;
using static UpdateCore.UpdateManager;

namespace UpdaterCsCore.Tests
{
    public class UpdateTaskTests
    {
        private string stateText, errorText, diskUri;
        /// <summary>
        /// Run does not clear this field, so a run that reports no progress keeps the previous
        /// run's value.
        /// </summary>
        private double progressValue;
        private bool isCancelled;

        private async Task Run(string source, string target, UpdateWorkData.UpdateMode updateMode, Action<string> onDiskChange = null)
        {
            stateText = errorText = diskUri = null;
            using (var manager = new UpdateManager(source, target))
            using (var cts = new CancellationTokenSource())
            {
                await UpdateTask.UpdateProcess(manager, updateMode, cts, () => false,
                    (text, _) => stateText = text, (value, _) => progressValue = value,
                    uri => { diskUri = uri; onDiskChange?.Invoke(uri); }, text => errorText = text);
                // Read inside the using, before the source is disposed; the empty-target test
                // expects it to be true.
                isCancelled = cts.IsCancellationRequested;
            }
        }

        private static string NewFolder()
        {
            // Only a name: the folder is not created here, which the missing-source test relies
            // on.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public async Task InstallCopiesTheTreeAndUpdateSkipsUnchangedFiles()
        {
            string source = NewFolder(), target = NewFolder();
            Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "aa");
            File.WriteAllText(Path.Combine(source, "sub", "deep", "b.txt"), "bbb");

            await Run(source, target, UpdateWorkData.UpdateMode.Install);
            Assert.Equal("bbb", File.ReadAllText(Path.Combine(target, "sub", "deep", "b.txt")));
            Assert.Equal("aa", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal(100, progressValue);
            Assert.Equal("Update completed.", stateText);
            Assert.Null(errorText);

            // Same size and newer than the source: Update leaves it, Install copies it again.
            File.WriteAllText(Path.Combine(target, "a.txt"), "XX");
            await Run(source, target, UpdateWorkData.UpdateMode.Update);
            Assert.Equal("XX", File.ReadAllText(Path.Combine(target, "a.txt")));
            await Run(source, target, UpdateWorkData.UpdateMode.Install);
            Assert.Equal("aa", File.ReadAllText(Path.Combine(target, "a.txt")));
            Directory.Delete(source, true);
            Directory.Delete(target, true);
        }

        [Fact]
        public async Task AnEmptyTargetReportsTheManagersErrorAndCancels()
        {
            await Run(NewFolder(), string.Empty, UpdateWorkData.UpdateMode.Install);
            Assert.Equal("Target path is empty.", errorText);
            Assert.True(isCancelled);
        }

        [Fact]
        public async Task AMissingSourceIsAskedForAsADisk()
        {
            string source = NewFolder(), target = NewFolder();
            await Run(source, target, UpdateWorkData.UpdateMode.Install, uri =>
            {
                // The prompt receives the source path; creating that folder with one file before
                // returning lets the job find the disk and copy c.txt.
                Directory.CreateDirectory(uri);
                File.WriteAllText(Path.Combine(uri, "c.txt"), "c");
            });
            Assert.Equal(source, diskUri);
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "c.txt")));
            Assert.Equal("Update completed.", stateText);
            Directory.Delete(source, true);
            Directory.Delete(target, true);
        }
    }
}
