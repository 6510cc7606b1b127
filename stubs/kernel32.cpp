// Stand-in for the Windows API kernel32.dll, which no Linux machine has: only
// GetPrivateProfileStringW, which Utility.GetIniElement calls. It reads a UTF-8 or ASCII INI
// file: [section] and key=value lines, names compared case-insensitively, spaces trimmed, lines
// starting with ';' ignored. Built by stubs.targets as libkernel32.dll.so.
#include <algorithm>
#include <cctype>
#include <cstdint>
#include <filesystem>
#include <fstream>
#include <string>

static std::string Trim(const std::string& text)
{
    auto begin = text.find_first_not_of(" \t\r\n");
    if (begin == std::string::npos)
    {
        return std::string();
    }
    return text.substr(begin, text.find_last_not_of(" \t\r\n") - begin + 1);
}

static std::string Lower(std::string text)
{
    for (auto& c : text)
    {
        c = (char)std::tolower((unsigned char)c);
    }
    return text;
}

static std::string Name(const char16_t* text)
{
    return Lower(Trim(std::filesystem::path(std::u16string(text ? text : u"")).u8string()));
}

extern "C" uint32_t GetPrivateProfileStringW(const char16_t* appName, const char16_t* keyName, const char16_t* defaultText,
    char16_t* returnedString, uint32_t size, const char16_t* fileName)
{
    std::u16string value = defaultText ? defaultText : u"";
    std::ifstream file(std::filesystem::path(std::u16string(fileName ? fileName : u"")));
    std::string section, line, app = Name(appName), key = Name(keyName);
    while (std::getline(file, line))
    {
        line = Trim(line);
        auto equal = line.find('=');
        if (line.empty() || line[0] == ';')
        {
            continue;
        }
        else if (line[0] == '[' && line.back() == ']')
        {
            section = Lower(Trim(line.substr(1, line.size() - 2)));
        }
        else if (section == app && equal != std::string::npos && Lower(Trim(line.substr(0, equal))) == key)
        {
            value = std::filesystem::u8path(Trim(line.substr(equal + 1))).u16string();
            break;
        }
    }

    if (size == 0)
    {
        return 0;
    }
    auto count = std::min<size_t>(value.size(), size - 1);
    value.copy(returnedString, count);
    returnedString[count] = 0;
    return (uint32_t)count;
}
