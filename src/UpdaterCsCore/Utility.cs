/*
 * Static helpers for the updater. They split a command line into tokens and look up options,
 * resolve a relative path against a base folder, read one INI value through the Win32 API, detect
 * a text encoding from its byte-order mark, and copy a file into the temp folder. Each helper
 * stands alone, and most of them report failure with an empty string or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.IO;

namespace UpdaterCsCore
{
    public static class Utility
    {
        /// <summary>
        /// 支持右鍵菜單形式的分割命令行參數
        /// </summary>
        public static List<string> CommandLineSplit(string commandLineText)
        {
            var result = new List<string>();
            int current = 0;
            // Each pass either skips one space or reads one whole token, leaving current just past
            // that token. Only ' ' separates tokens, so tabs stay inside them.
            while (current < commandLineText.Length)
            {
                int pos = 0;
                if (commandLineText[current] == ' ')
                {
                    current++;
                    continue;
                }
                else if (commandLineText[current] == '-')
                {
                    pos = current++;
                    while (true)
                    {
                        if (current + 1 >= commandLineText.Length || commandLineText[current + 1] == ' ')
                        {
                            current++;
                            result.Add(commandLineText.Substring(pos, current - pos));
                            break;
                        }
                        current++;
                    }
                }
                else if (commandLineText[current] == '"')
                {
                    // The token starts after the opening quote, ends before the closing quote and
                    // may contain spaces. There are no escapes. If no closing quote is found, the
                    // loop runs to the end and the rest of the line is dropped without adding a
                    // token.
                    pos = current = current + 1;
                    do
                    {
                        if (commandLineText[current] == '"')
                        {
                            result.Add(commandLineText.Substring(pos, current - pos));
                            current++;
                            break;
                        }
                        current++;
                    }
                    while (current < commandLineText.Length);
                }
                else
                {
                    pos = current;
                    while (true)
                    {
                        if (current + 1 >= commandLineText.Length || commandLineText[current + 1] == ' ')
                        {
                            current++;
                            result.Add(commandLineText.Substring(pos, current - pos));
                            break;
                        }

                        current++;
                    }
                }
            }

            return result;
        }

        public static string GetCommandLineParameter(IReadOnlyList<string> commandLine, string optionName)
        {
            // Returns the token after the first option that equals optionName, ignoring case. For
            // example, ["-path", "C:\a"] with "-PATH" gives "C:\a". A matching option in the last
            // position has no value and is skipped. A null list, an empty list, an empty name or
            // no match gives string.Empty.
            if (commandLine != null && 0 < commandLine.Count && !string.IsNullOrEmpty(optionName))
            {
                for (int i = 0; i < commandLine.Count; i++)
                {
                    var param = commandLine[i];

                    if (!string.IsNullOrEmpty(param))
                    {
                        if (param[0] == '-')
                        {
                            if (commandLine.Count > i + 1)
                            {
                                if (string.Equals(param, optionName, StringComparison.OrdinalIgnoreCase))
                                {
                                    return commandLine[i + 1];
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        public static bool ExistsCommandLineParameter(IReadOnlyList<string> commandLine, string optionName)
        {
            // The match works the same way as in GetCommandLineParameter but needs no following
            // value. Only tokens starting with '-' are compared, so optionName must include the
            // dash to ever match.
            if (commandLine != null && 0 < commandLine.Count && !string.IsNullOrEmpty(optionName))
            {
                for (int i = 0; i < commandLine.Count; i++)
                {
                    var param = commandLine[i];

                    if (!string.IsNullOrEmpty(param))
                    {
                        if (param[0] == '-')
                        {
                            if (string.Equals(param, optionName, StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static string GetFullPath(string currentPath, string relativePath)
        {
            // A trailing separator makes Uri treat currentPath as a folder. Without it, resolving
            // "data\x.ini" against "C:\app" would replace "app" instead of going below it.
            if (0 < currentPath.Length)
            {
                if (currentPath[currentPath.Length - 1] != '\\' && currentPath[currentPath.Length - 1] != '/')
                {
                    currentPath += Path.DirectorySeparatorChar;
                }
            }

            // A literal '%' is written as %25 before the Uri is built, so it is not read as the
            // start of an escape sequence. The final Replace turns any %25 left in LocalPath back
            // into '%'.
            currentPath = currentPath.Replace("%", "%25");
            var sourceRelativePath = relativePath.Replace("%", "%25");
            return new Uri(new Uri(currentPath), sourceRelativePath).LocalPath.Replace("%25", "%");
        }

        #region WIN32API

        public static class Win32API
        {
            /// <summary>
            /// Binds the Unicode export of GetPrivateProfileString. It returns the number of
            /// characters copied, not counting the terminating null.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll",
                EntryPoint = "GetPrivateProfileStringW", ExactSpelling = false,
                CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
            public static extern uint GetPrivateProfileString(
                string lpAppName, string lpKeyName, string lpDefault,
                System.Text.StringBuilder lpReturnedString, uint nSize,
                string lpFileName
                );
        }

        #endregion

        public static System.Text.Encoding DetectEncodingFromBOM(byte[] bytes)
        {
            // Fewer than two bytes cannot hold any BOM, so the result is null. Null also means
            // that no known BOM was found, for example in ASCII text or UTF-8 without a BOM.
            if (bytes.Length < 2)
            {
                return null;
            }

            // ビッグ エンディアン Unicode
            if (bytes[0] == 0xfe && bytes[1] == 0xff)
            {
                return new System.Text.UnicodeEncoding(true, true);
            }
            // リトル エンディアン Unicode
            else if (bytes[0] == 0xff && bytes[1] == 0xfe)
            {
                // リトル エンディアン UTF-32 の BOM と同一か注意してください
                if (4 <= bytes.Length && bytes[2] == 0 && bytes[3] == 0)
                {
                    // FF FE is checked before UTF-32 little-endian because both start with the
                    // same two bytes. FF FE 00 00 is therefore read as UTF-32.
                    return new System.Text.UTF32Encoding(false, true);
                }
                else
                {
                    return new System.Text.UnicodeEncoding(false, true);
                }
            }

            // The UTF-8 and UTF-32 big-endian marks start with EF and 00, which the two-byte
            // checks above never match, so their order here does not matter.
            if (bytes.Length >= 3)
            {
                // UTF-8
                if (bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
                {
                    return new System.Text.UTF8Encoding(true, true);
                }
            }

            if (bytes.Length >= 4)
            {
                // ビッグ エンディアン UTF-32
                if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0xfe && bytes[3] == 0xff)
                {
                    return new System.Text.UTF32Encoding(true, true);
                }
            }

            return null;
        }

        #region AppAutoUpdate

        public static string GetIniElement(string filePath, string appName, string keyName)
        {
            try
            {
                // ファイルの存在確認
                if (File.Exists(filePath) == false)
                {
                    return string.Empty;
                }

                var stringBuilder = new System.Text.StringBuilder(256);
                // When the key is missing, the API copies the sentinel default and returns its
                // length. The comparison below turns that into string.Empty, so a missing key and
                // an empty value give the same result. Values longer than the 256-character buffer
                // come back cut to fit.
                var result = Win32API.GetPrivateProfileString(appName, keyName, "___nonevalue___", stringBuilder, Convert.ToUInt32(stringBuilder.Capacity), filePath);
                // 取得結果が 0 より上なら文字列取得成功.
                if (0 < result)
                {
                    // 終了
                    var value = stringBuilder.ToString();
                    return value == "___nonevalue___" ? string.Empty : value;
                }
            }
            catch
            {
            }

            // 失敗
            return string.Empty;
        }

        /// <summary>
        /// ※注意作成したファイルを使う側で注意しててください。掃除を行いません。
        /// </summary>
        public static string CopyFileToTmp(string srcFilePath, out string errorText, string folderName = "")
        {
            // errorText is set before anything else so that the out value is valid on every
            // return. An empty return value always means failure, with the reason in errorText.
            errorText = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(srcFilePath))
                {
                    errorText = $"srcFilePath is empty. {nameof(ArgumentNullException)}";
                    return string.Empty;
                }
                if (!File.Exists(srcFilePath))
                {
                    errorText = $"srcFilePath is not found. {nameof(FileNotFoundException)}\n{srcFilePath}";
                    return string.Empty;
                }

                var tempFolder = Path.GetTempPath();
                if (string.IsNullOrEmpty(tempFolder))
                {
                    errorText = "GetTempPath is empty.";
                    return string.Empty;
                }
                if (!string.IsNullOrEmpty(folderName))
                {
                    // The optional subfolder is created on demand under the user temp path. An
                    // empty folderName puts the copy directly in the temp path.
                    tempFolder = Path.Combine(tempFolder, folderName);
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }
                }
                
                var tempFilePath = Path.Combine(tempFolder, Path.GetFileName(srcFilePath));
                if (File.Exists(tempFilePath))
                {
                    // Resetting the attributes to Normal clears read-only, so the Delete does not
                    // fail on a copy left by an earlier run. Two sources with the same file name
                    // map to the same temp path, and the later copy replaces the earlier one.
                    File.SetAttributes(tempFilePath, FileAttributes.Normal);
                    File.Delete(tempFilePath);
                }

                File.Copy(srcFilePath, tempFilePath, true);
                // The copy is marked Normal so that whoever uses it later can overwrite or delete
                // it.
                File.SetAttributes(tempFilePath, FileAttributes.Normal);

                return tempFilePath;
            }
            catch (Exception ex)
            {
                // Any I/O or permission exception is turned into its message here, and the method
                // then returns an empty path.
                errorText = ex.Message;
            }

            return string.Empty;
        }

        #endregion
    }
}
