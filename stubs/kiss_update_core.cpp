// Stand-in for the native update core kiss_update_core, which can't be had here: a small working
// replacement of the exports that src/UpdateCore/DllImport.cs declares. Strings are UTF-16 both
// ways; a text result is written into a buffer whose size in characters, NUL included, is given.
// Built by stubs.targets as libkiss_update_core.so.
#include <algorithm>
#include <atomic>
#include <cctype>
#include <cstdlib>
#include <string>

namespace
{
    // In index order: Japanese, English, Chinese_Simplified, Chinese_Taiwan.
    const int languageIds[] = { 1041, 1033, 2052, 1028 };
    const char16_t* const languageNames[] = { u"日本語", u"English", u"简体中文", u"繁體中文" };

    struct TextItem
    {
        const char16_t* name;
        const char16_t* texts[4];
    };

    const TextItem textTable[] =
    {
        { u"UpdateProcess_WaitingDisk", { u"%s を含むディスクを挿入してください。", u"Insert the disk that holds %s.", u"请插入包含 %s 的磁盘。", u"請插入包含 %s 的磁碟。" } },
        { u"UpdateProcess_Copying", { u"%s をコピーしています", u"Copying %s", u"正在复制 %s", u"正在複製 %s" } },
        { u"UpdateProcess_Completed", { u"更新が完了しました。", u"Update completed.", u"更新已完成。", u"更新已完成。" } },
        { u"UpdateProcess_Cancelled", { u"更新をキャンセルしました。", u"Update cancelled.", u"更新已取消。", u"更新已取消。" } },
    };

    std::atomic<int> currentLanguage(1033);

    int LanguageIndex(int language)
    {
        auto found = std::find(std::begin(languageIds), std::end(languageIds), language);
        return found == std::end(languageIds) ? -1 : (int)(found - std::begin(languageIds));
    }

    // Case-insensitive, with '-' or '_' between the parts: "ja", "zh-TW", "zh_Hant_HK", "en_US.UTF-8".
    int LanguageFromCode(const std::u16string& code)
    {
        std::string text;
        for (auto c : code)
        {
            text += c == u'_' ? '-' : c < 128 ? (char)std::tolower((int)c) : '?';
        }
        auto startsWith = [&text](const char* head) { return text.rfind(head, 0) == 0; };
        if (startsWith("ja"))
        {
            return 1041;
        }
        if (startsWith("zh-tw") || startsWith("zh-hk") || startsWith("zh-mo") || startsWith("zh-hant"))
        {
            return 1028;
        }
        return startsWith("zh") ? 2052 : 1033;
    }

    std::u16string Text(const std::u16string& itemName, int language)
    {
        int index = LanguageIndex(language);
        for (const auto& item : textTable)
        {
            if (index != -1 && itemName == item.name)
            {
                return item.texts[index];
            }
        }
        return std::u16string();
    }

    void CopyText(const std::u16string& text, char16_t* buffer, int size)
    {
        if (buffer != nullptr && 0 < size)
        {
            auto count = std::min<size_t>(text.size(), (size_t)size - 1);
            text.copy(buffer, count);
            buffer[count] = 0;
        }
    }
}

extern "C"
{
    int DLL_UpdateCore_Localize_GetLanguageFromLanguageID(int langId)
    {
        if (LanguageIndex(langId) != -1)
        {
            return langId;
        }
        switch (langId & 0x3ff)
        {
        case 0x11:
            return 1041;
        case 0x04:
            return (langId == 0x0404 || langId == 0x0c04 || langId == 0x1404) ? 1028 : 2052;
        }
        return 1033;
    }

    int DLL_UpdateCore_Localize_GetLanguageFromLanguageCode(const char16_t* langCode)
    {
        return LanguageFromCode(langCode ? langCode : u"");
    }

    // The user's UI language comes from the first set of LC_ALL, LC_MESSAGES and LANG.
    int DLL_UpdateCore_Localize_GetUserDefaultUILanguageID()
    {
        for (auto name : { "LC_ALL", "LC_MESSAGES", "LANG" })
        {
            std::string value = std::getenv(name) ? std::getenv(name) : "";
            if (!value.empty())
            {
                return (value == "C" || value == "POSIX") ? 1033 : LanguageFromCode(std::u16string(value.begin(), value.end()));
            }
        }
        return 1033;
    }

    void DLL_UpdateCore_Localize_SetCurrentLanguage(int language)
    {
        if (LanguageIndex(language) != -1)
        {
            currentLanguage = language;
        }
    }

    void DLL_UpdateCore_Localize_SetCurrentLanguageFromUserUILanguage()
    {
        currentLanguage = DLL_UpdateCore_Localize_GetLanguageFromLanguageID(DLL_UpdateCore_Localize_GetUserDefaultUILanguageID());
    }

    int DLL_UpdateCore_Localize_GetCurrentLanguage()
    {
        return currentLanguage;
    }

    int DLL_UpdateCore_Localize_GetLanguageIndex(int language)
    {
        return LanguageIndex(language);
    }

    void DLL_UpdateCore_Localize_GetLanguageName(int language, char16_t* text, int textSize)
    {
        int index = LanguageIndex(language);
        CopyText(index == -1 ? u"" : languageNames[index], text, textSize);
    }

    void DLL_UpdateCore_Localize_GetText(const char16_t* itemName, int language, char16_t* text, int textSize)
    {
        CopyText(Text(itemName ? itemName : u"", language), text, textSize);
    }
}
