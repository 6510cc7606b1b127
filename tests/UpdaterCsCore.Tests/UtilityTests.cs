/*
 * Unit tests for the Utility helpers and the IReadOnlyListCustom base class. They cover
 * command-line splitting and lookup, path joining, BOM detection, copying a file to a temp folder,
 * INI reading and list enumeration. Two tests write real files under the temp path and delete them
 * at the end. The assembly attribute below turns off parallel runs across all test classes, since
 * the localization test changes the current language that other tests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UpdateCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdaterCsCore.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void CommandLineIsSplitAndSearched()
        {
            // The quotes group "/tmp/a b" into one element and are dropped; the flag keeps its
            // original case.
            var commandLine = Utility.CommandLineSplit("-Source \"/tmp/a b\" text -last");
            Assert.Equal(new[] { "-Source", "/tmp/a b", "text", "-last" }, commandLine);
            // Lookup ignores case and returns the element after the matching name; an absent name
            // gives an empty string, not null.
            Assert.Equal("/tmp/a b", Utility.GetCommandLineParameter(commandLine, "-source"));
            Assert.Equal(string.Empty, Utility.GetCommandLineParameter(commandLine, "-target"));
            Assert.True(Utility.ExistsCommandLineParameter(commandLine, "-SOURCE"));
            Assert.True(Utility.ExistsCommandLineParameter(commandLine, "-last"));
        }

        [Fact]
        public void GetFullPathKeepsTheFolderAndResolvesDots()
        {
            Assert.Equal("/tmp/x/a.txt", Utility.GetFullPath("/tmp/x", "a.txt"));
            // The trailing slash on the folder makes no difference, ".." steps up to /tmp, and %
            // stays literal.
            Assert.Equal("/tmp/y/100%.txt", Utility.GetFullPath("/tmp/x/", "../y/100%.txt"));
        }

        [Fact]
        public void DetectEncodingFromBOMTellsEachBOM()
        {
            Assert.Equal(Encoding.BigEndianUnicode.CodePage, Utility.DetectEncodingFromBOM(new byte[] { 0xfe, 0xff, 0x00, 0x41 }).CodePage);
            Assert.Equal(Encoding.Unicode.CodePage, Utility.DetectEncodingFromBOM(new byte[] { 0xff, 0xfe, 0x41, 0x00 }).CodePage);
            // The bytes ff fe 00 00 are read as UTF-32, so the four-byte mark is told apart from
            // the two-byte ff fe.
            Assert.Equal(Encoding.UTF32.CodePage, Utility.DetectEncodingFromBOM(new byte[] { 0xff, 0xfe, 0x00, 0x00 }).CodePage);
            Assert.Equal(Encoding.UTF8.CodePage, Utility.DetectEncodingFromBOM(new byte[] { 0xef, 0xbb, 0xbf, 0x41 }).CodePage);
            Assert.Equal(12001, Utility.DetectEncodingFromBOM(new byte[] { 0x00, 0x00, 0xfe, 0xff }).CodePage);
            Assert.Null(Utility.DetectEncodingFromBOM(new byte[] { 0x41, 0x42, 0x43 }));
        }

        [Fact]
        public void CopyFileToTmpCopiesAReadOnlyFile()
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            File.SetAttributes(source, FileAttributes.ReadOnly);

            var folder = Guid.NewGuid().ToString("N");
            var copy = Utility.CopyFileToTmp(source, out var errorText, folder);
            Assert.Equal(string.Empty, errorText);
            // The folder argument names a subfolder of the temp path, and the file keeps its own
            // name there.
            Assert.Equal(Path.Combine(Path.GetTempPath(), folder, Path.GetFileName(source)), copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));
            Assert.False(File.GetAttributes(copy).HasFlag(FileAttributes.ReadOnly));

            Assert.Equal(string.Empty, Utility.CopyFileToTmp(source + ".missing", out errorText));
            Assert.Contains("not found", errorText);
            // Read-only is cleared first because File.Delete fails on a read-only file on Windows.
            File.SetAttributes(source, FileAttributes.Normal);
            File.Delete(source);
            Directory.Delete(Path.GetDirectoryName(copy), true);
        }

        [Fact]
        public void GetIniElementReadsTheFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            // The match ignores case and surrounding spaces in both names, skips the ; line and
            // the same key under [Other], and trims the value.
            File.WriteAllText(file, "[Other]\nVersion=0.1\n; Version=0.2\n[ AppAutoUpdate ]\n version = 1.2.3 \n");
            Assert.Equal("1.2.3", Utility.GetIniElement(file, "appautoupdate", "VERSION"));
            Assert.Equal(string.Empty, Utility.GetIniElement(file, "AppAutoUpdate", "Url"));
            File.Delete(file);
            // With the file gone, the lookup gives an empty string.
            Assert.Equal(string.Empty, Utility.GetIniElement(file, "AppAutoUpdate", "Version"));
        }

        /// <summary>
        /// Overrides only the indexer and Count; enumeration comes from the base class.
        /// </summary>
        private class NumberList : IReadOnlyListCustom<int>
        {
            public override int this[int index] => index * 10;
            public override int Count => 3;
        }

        [Fact]
        public void IReadOnlyListCustomEnumeratesInOrder()
        {
            Assert.Equal(new[] { 0, 10, 20 }, new List<int>(new NumberList()));
        }
    }
}
