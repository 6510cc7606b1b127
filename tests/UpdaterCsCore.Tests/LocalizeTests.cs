/*
 * Checks the Localize wrappers against the native core's language tables and texts. The current
 * language set here outlives the test, so the test ends by setting English again, which the
 * English state texts expected in the update tests rely on.
 */
using UpdateCore;
using Xunit;
using static UpdateCore.Localize;

namespace UpdaterCsCore.Tests
{
    public class LocalizeTests
    {
        [Fact]
        public void LanguagesAndTextsComeFromTheCore()
        {
            SetCurrentLanguage(Language.Japanese);
            Assert.Equal(Language.Japanese, GetCurrentLanguage());
            Assert.Equal("更新が完了しました。", GetText("UpdateProcess_Completed"));
            // An unknown value such as 1 is not taken, and the current language stays Japanese.
            SetCurrentLanguage((Language)1);
            Assert.Equal(Language.Japanese, GetCurrentLanguage());

            Assert.Equal(Language.Chinese_Taiwan, GetLanguageFromLanguageCode("zh_TW"));
            Assert.Equal(Language.Chinese_Simplified, GetLanguageFromLanguageCode("ZH-cn"));
            // Codes and IDs with no table entry fall back to English.
            Assert.Equal(Language.English, GetLanguageFromLanguageCode("de-DE"));
            Assert.Equal(Language.Japanese, GetLanguageFromLanguageID(0x0411));
            Assert.Equal(Language.Chinese_Taiwan, GetLanguageFromLanguageID(0x0c04));
            Assert.Equal(Language.Chinese_Simplified, GetLanguageFromLanguageID(0x1004));
            Assert.Equal(Language.English, GetLanguageFromLanguageID(0x0407));

            Assert.Equal(2, GetLanguageIndex(Language.Chinese_Simplified));
            // A value with no entry gets index -1.
            Assert.Equal(-1, GetLanguageIndex((Language)0));
            Assert.Equal("繁體中文", GetLanguageName(Language.Chinese_Taiwan));

            Assert.Equal("Copying {0}", ConvertCStyleFormat(GetText("UpdateProcess_Copying", Language.English)));
            Assert.Equal("Copying {0}", ConvertCStyleFormat("Copying %S"));
            Assert.Equal(string.Empty, GetText("NoSuchItem", Language.English));
            SetCurrentLanguage(Language.English);
        }
    }
}
