/*
 * Forwards language selection, language lookup and text retrieval to native update-core functions.
 * Each Language value is passed as its int, and native ints are cast back to Language. The string
 * getters have the native side fill the shared DllBase.tmpStringBuilder and copy it out at once,
 * so its contents last only until the next such call. ConvertCStyleFormat turns C-style format
 * specs into .NET placeholders so that localized texts can go through string.Format.
 */
using System;
using System.Runtime.InteropServices;

namespace UpdateCore
{
    public static class Localize
    {
        public enum Language
        {
            Japanese = 1041,
            English = 1033,
            Chinese_Simplified = 2052,
            Chinese_Taiwan = 1028,
        }

        public static void SetCurrentLanguageFromUserUILanguage()
        {
            UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_SetCurrentLanguageFromUserUILanguage();
        }

        public static void SetCurrentLanguage(Language language)
        {
            UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_SetCurrentLanguage((int)language);
        }

        public static Language GetLanguageFromLanguageID(int langId)
        {
            // A native result outside the four named members still casts without error, giving an
            // unnamed Language value.
            return (Language)UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetLanguageFromLanguageID(langId);
        }

        public static Language GetLanguageFromLanguageCode(string langCode)
        {
            return (Language)UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetLanguageFromLanguageCode(langCode);
        }

        public static int GetUserDefaultUILanguageID()
        {
            return UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetUserDefaultUILanguageID();
        }

        public static int GetLanguageIndex(Language language)
        {
            return UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetLanguageIndex((int)language);
        }

        public static Language GetCurrentLanguage()
        {
            return (Language)UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetCurrentLanguage();
        }

        public static string GetLanguageName(Language language)
        {
            UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetLanguageName((int)language, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
            // ToString copies the shared buffer here, before any later call can overwrite it.
            return DllBase.tmpStringBuilder.ToString();
        }

        public static string GetText(string itemName, Language language)
        {
            UpdateCore.DllImport.Localize.DLL_UpdateCore_Localize_GetText(itemName, (int)language, DllBase.tmpStringBuilder, DllBase.tmpStringBuilder.Capacity + 1);
            return DllBase.tmpStringBuilder.ToString();
        }

        public static string GetText(string itemName)
        {
            // The language comes from the native current setting, so the result follows the last
            // SetCurrentLanguage call or the user UI language call.
            return GetText(itemName, GetCurrentLanguage());
        }

        /// <summary>
        /// Replaces each %-spec with {n} in order. Example: "%s of %d" gives "{0} of {1}". The scan
        /// takes characters from '%' to 'Z' and then drops one more character, if there is one.
        /// </summary>
        public static string ConvertCStyleFormat(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // C# format => {0}{1}
            // C  format => %s%s

            int args = 0;
            while (true)
            {
                // Each pass searches again from the start. This works because every spec it finds
                // is replaced by "{n}", which holds no '%'.
                var pos1 = text.IndexOf("%");
                // A '%' that is the last character stops the loop and stays in the text unchanged.
                if (pos1 == -1 || pos1 == text.Length - 1)
                {
                    break;
                }

                int add = 0;
                while (pos1 + add < text.Length && text[pos1 + add] >= '%' && text[pos1 + add] <= 'Z')
                {
                    add++;
                }

                var head = text.Substring(0, pos1);
                // Math.Min keeps the start index within the string when the spec runs to its end.
                // For "100%%", add = 2 and the tail is empty, which gives "100{0}".
                var tail = text.Substring(Math.Min(pos1 + (add + 1), text.Length));
                text = head + "{" + args++.ToString() + "}" + tail;
            }

            return text;
        }
    }
}
