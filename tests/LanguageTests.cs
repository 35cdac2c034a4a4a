/*
 * Checks the language popup, which saves the choice as LanguageID and redraws both scene texts and
 * texts set in code without a reload. It also checks the download of a newer localization file
 * when the remote config names a higher version. The last test covers how LocalizationManager
 * picks a column: a saved language that names one, else the system UI culture, else English.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LanguageTests
    {
        const string Popup = "Canvas/LanguageSelection(Clone)/Window/";

        [Fact]
        public void ChoosingALanguageSavesItAndChangesTheScreenAtOnce()
        {
            Harness.Home();
            Harness.Do("click Canvas/Home/Language");
            // The current language's row shows an Active child and every other row a Deactive one.
            Assert.Contains(Popup + "Languages/English/Active", Harness.Do("tree"));

            Harness.Do("click " + Popup + "Languages/French");

            Assert.Equal("French", PlayerPrefs.GetString("LanguageID"));
            string screen = Harness.Do("screen");
            // The home button and the popup's own Close text both change at once.
            Assert.Contains("Canvas/Home/Language/Text: Langue", screen);
            Assert.Contains(Popup + "Close/Text: Fermer", screen);
            string tree = Harness.Do("tree");
            Assert.Contains(Popup + "Languages/French/Active", tree);
            Assert.Contains(Popup + "Languages/English/Deactive", tree);
            Assert.DoesNotContain(Popup + "Languages/French/Deactive", tree);
        }

        [Fact]
        public void ChoosingALanguageChangesTheHomeTextsSetInCode()
        {
            Harness.Home();
            Harness.Do("click Canvas/Home/Language");
            Harness.Do("click " + Popup + "Languages/French");
            string screen = Harness.Do("screen");
            Assert.Contains("Canvas/Home/SongList/ScrollView/Content/Song0/Play/Text: Jouer", screen);
            // Texts built in code, such as the Play label and the music state, also follow the new
            // language.
            Assert.Contains("Canvas/Home/Music/Text: Musique : oui", screen);
        }

        [Fact]
        public void NewerRemoteLanguageFileIsDownloadedSavedAndUsedFromThenOn()
        {
            Harness.Home(d =>
            {
                string server = Path.Combine(d, "server");
                Directory.CreateDirectory(server);
                // The server folder holds a localization file with changed texts. The remote
                // config gives LanguageVersion 1.1 and a ConfigPath in that folder, and
                // GAME_REMOTE_CONFIG points the game at the config.
                File.WriteAllText(Path.Combine(server, "localization.csv"), "Key,English,French\nLANGUAGE,Languages v2,Langues v2");
                File.WriteAllText(Path.Combine(d, "rc.json"), "{\"LanguageVersion\":\"1.1\",\"ConfigPath\":\"file://" + server + "/songconfig.csv\"}");
                System.Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.Combine(d, "rc.json"));
            });
            // The download finishes later, so the test waits for the copy saved in the data
            // folder.
            Harness.Until(() => File.Exists(Path.Combine(Harness.Data, "localization.csv")));
            Assert.Contains("Canvas/Home/Language/Text: Languages v2", Harness.Do("screen"));
            Assert.Equal("1.1", Configuration.GetLanguageVersion());

            // After a restart the saved copy is still used.
            Harness.Restart();
            Assert.Contains("Canvas/Home/Language/Text: Languages v2", Harness.Do("screen"));
        }

        [Theory]
        [InlineData("French", "de-DE", "Bonjour")]
        [InlineData("", "fr-FR", "Bonjour")]
        [InlineData("", "de-DE", "Hello")]
        [InlineData("German", "fr-FR", "Hello")]
        public void DictionaryTakesSavedThenSystemThenEnglish(string saved, string culture, string expected)
        {
            // LanguageID is written as a string pref. French wins over a German culture, and
            // German, which names no column, falls back to English even under a French culture.
            Harness.Launch(Harness.Prefs("", "\"LanguageID\":\"" + saved + "\""));
            // The culture is swapped only around parsing and restored in finally, so the choice is
            // made while the dictionary is read and later tests keep their culture.
            CultureInfo before = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                // An escaped \n inside a cell becomes a real line break in the value.
                Assert.True(LocalizationManager.instance.GetDictionary("Key,English,French\nHELLO,Hello,Bonjour\nLINES,one\\ntwo,un\\ndeux"));
            }
            finally { CultureInfo.CurrentUICulture = before; }

            Assert.Equal(expected, LocalizationManager.instance.GetLocalizedValue("HELLO"));
            Assert.Equal(expected == "Hello" ? "one\ntwo" : "un\ndeux", LocalizationManager.instance.GetLocalizedValue("LINES"));
            // A missing key returns the key itself with its underscores turned into spaces.
            Assert.Equal("NO SUCH KEY", LocalizationManager.instance.GetLocalizedValue("NO_SUCH_KEY"));
        }
    }
}
