// Stand-in for the native update core kiss_update_core, which can't be had here: a small working
// replacement of the exports that src/UpdateCore/DllImport.cs declares. Strings are UTF-16 both
// ways; a text result is written into a buffer whose size in characters, NUL included, is given.
// Built by stubs.targets as libkiss_update_core.so.
#include <algorithm>
#include <atomic>
#include <cctype>
#include <chrono>
#include <condition_variable>
#include <cstdlib>
#include <filesystem>
#include <mutex>
#include <string>
#include <thread>
#include <vector>

namespace fs = std::filesystem;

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

    struct UpdateManager
    {
        std::u16string sourcePath, targetPath, lastErrorText;
    };

    // All state behind one mutex: it is polled from another thread while the worker runs.
    struct UpdateProcess
    {
        std::mutex mutex;
        std::condition_variable changed;
        std::thread worker;
        std::u16string sourcePath, targetPath, stateItem, stateArgument, lastErrorText;
        int updateMode = -1;
        bool isSetup = false, isStarted = false, isProcessing = false, isWaitingDisk = false;
        bool isSuspended = false, isCancelRequested = false, isError = false, isStateRead = false;
        double progressValue = 0;
    };

    void SetState(UpdateProcess* process, const char16_t* item, const std::u16string& argument)
    {
        process->stateItem = item;
        process->stateArgument = argument;
        process->isStateRead = false;
    }

    // Copies the source tree into the target; returns the final state item, or nullptr after an error.
    const char16_t* CopyTree(UpdateProcess* process, std::unique_lock<std::mutex>& lock)
    {
        fs::path source = process->sourcePath, target = process->targetPath, relative = ".";
        int updateMode = process->updateMode;
        std::vector<fs::path> files;
        try
        {
            // The source folder is the disk: while it is missing, wait for a disk change check.
            while (!fs::exists(source))
            {
                process->isWaitingDisk = true;
                SetState(process, u"UpdateProcess_WaitingDisk", process->sourcePath);
                process->changed.wait(lock, [process] { return process->isCancelRequested || !process->isWaitingDisk; });
                if (process->isCancelRequested)
                {
                    return u"UpdateProcess_Cancelled";
                }
            }
            for (auto& entry : fs::recursive_directory_iterator(source))
            {
                if (entry.is_regular_file())
                {
                    files.push_back(entry.path());
                }
            }
            std::sort(files.begin(), files.end());

            for (size_t i = 0; i < files.size(); i++)
            {
                process->changed.wait(lock, [process] { return process->isCancelRequested || !process->isSuspended; });
                if (process->isCancelRequested)
                {
                    return u"UpdateProcess_Cancelled";
                }
                relative = files[i].lexically_relative(source);
                SetState(process, u"UpdateProcess_Copying", relative.u16string());
                // The caller only polls: give it up to a second to read this file's state.
                process->changed.wait_for(lock, std::chrono::seconds(1), [process] { return process->isCancelRequested || process->isStateRead; });
                lock.unlock();
                auto targetFile = target / relative;
                if (updateMode != 1 || !fs::exists(targetFile) || fs::file_size(targetFile) != fs::file_size(files[i])
                    || fs::last_write_time(targetFile) < fs::last_write_time(files[i]))
                {
                    fs::create_directories(targetFile.parent_path());
                    fs::copy_file(files[i], targetFile, fs::copy_options::overwrite_existing);
                }
                lock.lock();
                process->progressValue = 100.0 * (i + 1) / files.size();
            }
        }
        catch (const fs::filesystem_error& error)
        {
            if (!lock.owns_lock())
            {
                lock.lock();
            }
            process->isError = true;
            process->lastErrorText = u"Failed to copy " + relative.u16string() + u": " + fs::u8path(error.code().message()).u16string();
            return nullptr;
        }
        process->progressValue = 100;
        return u"UpdateProcess_Completed";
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

extern "C"
{
    UpdateManager* DLL_UpdateCore_UpdateManager_Create(const char16_t* sourcePath, const char16_t* targetPath)
    {
        return new UpdateManager { sourcePath ? sourcePath : u"", targetPath ? targetPath : u"" };
    }

    void DLL_UpdateCore_UpdateManager_Destroy(UpdateManager* manager)
    {
        delete manager;
    }

    void DLL_UpdateCore_UpdateManager_GetLastErrorText(UpdateManager* manager, char16_t* text, int textSize)
    {
        CopyText(manager->lastErrorText, text, textSize);
    }

    UpdateProcess* DLL_UpdateCore_UpdateProcess_Create()
    {
        return new UpdateProcess();
    }

    void DLL_UpdateCore_UpdateProcess_SetRequestCancelProcess(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        process->isCancelRequested = true;
        process->changed.notify_all();
    }

    void DLL_UpdateCore_UpdateProcess_Destroy(UpdateProcess* process)
    {
        DLL_UpdateCore_UpdateProcess_SetRequestCancelProcess(process);
        if (process->worker.joinable())
        {
            process->worker.join();
        }
        delete process;
    }

    bool DLL_UpdateCore_UpdateProcess_Setup(UpdateProcess* process, UpdateManager* manager, int updateMode)
    {
        if (manager->sourcePath.empty() || manager->targetPath.empty() || (updateMode != 0 && updateMode != 1))
        {
            manager->lastErrorText = manager->sourcePath.empty() ? u"Source path is empty."
                : manager->targetPath.empty() ? u"Target path is empty." : u"Unknown update mode.";
            return false;
        }
        std::lock_guard<std::mutex> lock(process->mutex);
        process->sourcePath = manager->sourcePath;
        process->targetPath = manager->targetPath;
        process->updateMode = updateMode;
        process->isSetup = true;
        return true;
    }

    bool DLL_UpdateCore_UpdateProcess_Start(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        if (!process->isSetup || process->isStarted)
        {
            process->lastErrorText = process->isStarted ? u"UpdateProcess is already started." : u"UpdateProcess is not set up.";
            return false;
        }
        // Processing is on before the worker starts: the caller's poll ends as soon as it is off.
        process->isStarted = process->isProcessing = true;
        process->worker = std::thread([process]
        {
            std::unique_lock<std::mutex> lock(process->mutex);
            auto endItem = CopyTree(process, lock);
            if (endItem != nullptr)
            {
                SetState(process, endItem, u"");
            }
            process->isProcessing = false;
        });
        return true;
    }

    bool DLL_UpdateCore_UpdateProcess_IsProcessing(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        return process->isProcessing;
    }

    // The state text in the current language, its %s filled in.
    void DLL_UpdateCore_UpdateProcess_GetStateText(UpdateProcess* process, char16_t* text, int textSize)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        process->isStateRead = true;
        process->changed.notify_all();
        auto stateText = Text(process->stateItem, currentLanguage);
        auto pos = stateText.find(u"%s");
        CopyText(pos == std::u16string::npos ? stateText : stateText.replace(pos, 2, process->stateArgument), text, textSize);
    }

    double DLL_UpdateCore_UpdateProcess_GetProgressValue(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        return process->progressValue;
    }

    bool DLL_UpdateCore_UpdateProcess_IsWaitingDiskChange(UpdateProcess* process, char16_t* uri, int uriSize)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        CopyText(process->isWaitingDisk ? process->sourcePath : u"", uri, uriSize);
        return process->isWaitingDisk;
    }

    void DLL_UpdateCore_UpdateProcess_SetRequestDiskChangeCheck(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        process->isWaitingDisk = false;
        process->changed.notify_all();
    }

    bool DLL_UpdateCore_UpdateProcess_IsSuspendProcesses(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        return process->isSuspended;
    }

    void DLL_UpdateCore_UpdateProcess_SetSuspendProcess(UpdateProcess* process, bool suspend)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        process->isSuspended = suspend;
        process->changed.notify_all();
    }

    bool DLL_UpdateCore_UpdateProcess_IsProcessError(UpdateProcess* process)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        return process->isError;
    }

    void DLL_UpdateCore_UpdateProcess_GetLastErrorText(UpdateProcess* process, char16_t* text, int textSize)
    {
        std::lock_guard<std::mutex> lock(process->mutex);
        CopyText(process->lastErrorText, text, textSize);
    }
}
