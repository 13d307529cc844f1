/*
 * Tests the portal configuration and text services. CPConfigService.getIt gives a new, unstored
 * config when tblCPConfig is empty, the first row when there are several, and null without a
 * database. save stores the config so that a later getIt reads the same row. Texts are read per
 * language and per token across languages on the shared as3 database, and unknown languages give
 * null or empty results.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using Xunit;

namespace SelvaLix.Tests
{
    /// <summary>
    /// tblCPConfig holds one row, so these tests get a database of their own.
    /// </summary>
    public class CPConfigServiceTests
    {
        [Fact]
        public void WithoutARowANewConfigIsGivenAndItIsStored()
        {
            using (As3Db db = new As3Db())
            {
                CPConfig cfg = CPConfigService.getIt(db.ConnStr);
                // An idCPConfig of 0 marks a config not yet stored; save gives it the row id that
                // getIt later finds.
                Assert.Equal(0, cfg.idCPConfig);

                cfg.EnableCP = true;
                cfg.ContactUs = "contact@x.test";
                cfg.LogoSizeInPixel = 120;
                Assert.True(CPConfigService.save(db.ConnStr, cfg));

                CPConfig loaded = CPConfigService.getIt(db.ConnStr);
                Assert.Equal(cfg.idCPConfig, loaded.idCPConfig);
                Assert.True(loaded.EnableCP);
                Assert.Equal("contact@x.test", loaded.ContactUs);
                Assert.Equal(120, loaded.LogoSizeInPixel);
                // LastChangesOfLangFiles was never set, so it stays null after the round trip.
                Assert.Null(loaded.LastChangesOfLangFiles);
            }
        }

        [Fact]
        public void WithSeveralRowsTheFirstIsUsed()
        {
            using (As3Db db = new As3Db())
            {
                // Two rows go in with one statement, and getIt must pick the one listed first.
                db.Exec("insert into tblCPConfig (ContactUs) values ('first'), ('second')");

                Assert.Equal("first", CPConfigService.getIt(db.ConnStr).ContactUs);
            }
        }

        [Fact]
        public void WithoutDatabaseNoConfigIsGiven()
        {
            Assert.Null(CPConfigService.getIt(As3Db.Missing));
            Assert.False(CPConfigService.save(As3Db.Missing, new CPConfig()));
        }
    }

    [Collection("as3")]
    public class CPTextServiceTests
    {
        private readonly As3Db db;

        public CPTextServiceTests(As3Db db)
        {
            this.db = db;
        }

        /// <summary>
        /// Saves an allowed language whose token and name are both the given token; save fills
        /// idCPLanguage.
        /// </summary>
        private CPLanguage SaveLanguage(string token)
        {
            CPLanguage lg = new CPLanguage { LangToken = token, LanguageName = token, LanguageIsAllowed = true };
            Assert.True(CPLanguageService.save(db.ConnStr, lg));
            return lg;
        }

        [Fact]
        public void TextsAreLoadedPerLanguageAndPerToken()
        {
            CPLanguage en = SaveLanguage("t1");
            CPLanguage de = SaveLanguage("t2");
            // Texts are saved with zz_b first, so the read below checks that zz_a still comes back
            // first.
            Assert.True(CPTextService.save(db.ConnStr, new CPText { idxCPLanguage = en.idCPLanguage, Token = "zz_b", CPTextOrg = "B" }));
            Assert.True(CPTextService.save(db.ConnStr, new CPText { idxCPLanguage = en.idCPLanguage, Token = "zz_a", CPTextOrg = "A" }));
            Assert.True(CPTextService.save(db.ConnStr, new CPText { idxCPLanguage = de.idCPLanguage, Token = "zz_a", CPTextOrg = "A2" }));

            Assert.Equal(de.idCPLanguage, CPLanguageService.getCPLanguage(db.ConnStr, "t2").idCPLanguage);
            CPTextAggregate texts = CPTextService.getAllForLanguage(db.ConnStr, "t1");
            Assert.Equal(new[] { "zz_a", "zz_b" }, new[] { texts[0].Token, texts[1].Token });
            Assert.Equal("t1", texts[1].LangToken);
            CPTextAggregate byToken = CPTextService.getByToken(db.ConnStr, "zz_a");
            Assert.Equal(new[] { "t1", "t2" }, new[] { byToken[0].LangToken, byToken[1].LangToken });
        }

        [Fact]
        public void UnknownLanguageGivesNoLanguageAndNoTexts()
        {
            Assert.Null(CPLanguageService.getCPLanguage(db.ConnStr, "xx"));
            Assert.Empty(CPTextService.getAllForLanguage(db.ConnStr, "xx"));
            // Without a database the result is null, not an empty aggregate.
            Assert.Null(CPTextService.getAllForLanguage(As3Db.Missing, "t1"));
        }
    }
}
