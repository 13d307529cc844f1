/*
 * Checks that ASLanguage.syncLanguageFolder imports a cp.xml file into a fresh As3Db, storing its
 * language, its texts and the time of last change. It also checks that a later file is applied
 * only when its LastChange is newer than the stored one.
 */
using System;
using System.IO;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using Xunit;

namespace SelvaLix.Tests
{
    public class ASLanguageTests
    {
        /// <summary>
        /// Writes cp.xml with one English language holding two texts, hello and bye, so a full
        /// import gives two texts.
        /// </summary>
        private static void WriteFile(string dir, string lastChange, string hello)
        {
            File.WriteAllText(Path.Combine(dir, "cp.xml"), "<ASLanguage><Main><LastChange>" + lastChange + "</LastChange></Main><Languages>"
                + "<Language token=\"en\" name=\"English\"><Text id=\"hello\" value=\"" + hello + "\"/><Text id=\"bye\" value=\"Bye\"/></Language>"
                + "</Languages></ASLanguage>");
        }

        [Fact]
        public void ALanguageFileIsImportedOnlyWhenItIsNewer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sllang_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (As3Db db = new As3Db())
                {
                    WriteFile(dir, "2020-01-01T10:00:00", "Hello");
                    Assert.True(new ASLanguage().syncLanguageFolder(db.ConnStr, dir, "CP"));
                    Assert.Equal(2, CPTextService.getAllForLanguage(db.ConnStr, "en").Count);
                    Assert.Equal("English", CPLanguageService.getCPLanguage(db.ConnStr, "en").LanguageName);
                    Assert.NotNull(CPConfigService.getIt(db.ConnStr).LastChangesOfLangFiles);

                    // The LastChange is the same but the text differs, so the stored text must
                    // stay Hello.
                    WriteFile(dir, "2020-01-01T10:00:00", "Hi");
                    new ASLanguage().syncLanguageFolder(db.ConnStr, dir, "CP");
                    Assert.Equal("Hello", CPTextService.getByToken(db.ConnStr, "hello")[0].CPTextOrg);

                    // A later LastChange replaces the text rather than adding a second row,
                    // leaving exactly one hello text.
                    WriteFile(dir, "2100-01-01T10:00:00", "Hi");
                    new ASLanguage().syncLanguageFolder(db.ConnStr, dir, "CP");
                    Assert.Equal("Hi", Assert.Single(CPTextService.getByToken(db.ConnStr, "hello")).CPTextOrg);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
