/*
 * Checks the PelteLinMySQL.NET helpers one call at a time. It covers number and yes/no parsing
 * with fallbacks, cuts around a separator, path building, ISO date round trips, key-bound tickets
 * that expire, and the symmetric encryption pairs. Every assertion calls a static helper or an
 * extension method directly, so the tests share no state and run in any order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using PelteLinMySQL.NET;
using Xunit;

namespace PelteLin.Tests
{
    public class SWUtilTests
    {
        [Fact]
        public void ConversionsFallBackToTheDefault()
        {
            Assert.Equal(42, SWUtil.strToIntDef(" 42 ", 0));
            // Trailing characters make the whole parse fail, so the default 7 comes back rather
            // than the leading 4.
            Assert.Equal(7, SWUtil.strToIntDef("4x", 7));
            Assert.Equal(2.5, SWUtil.strToDoubleDef("2.5", 0));
            Assert.True(SWUtil.isStrYes("Ja") && SWUtil.isStrNo("false") && !SWUtil.isStrYes("maybe"));
            Assert.Equal("ab", SWUtil.getStrUpTo("ab#cd", "#"));
            Assert.Equal("cd", SWUtil.getStrFrom("ab#cd", "#", "none"));
            // When the separator is absent, getStrFrom returns its third argument instead of an
            // empty string or the input.
            Assert.Equal("none", SWUtil.getStrFrom("abcd", "#", "none"));
            Assert.Equal("AB", SWUtil.Hex4StringToString("00410042"));
            // The key is absent from the configuration, so the default path is used; with the true
            // flag it is rooted at the application base directory and its backslash becomes the
            // platform separator.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dir", "f.xml"), SWUtil.getAppConfig("NoSuchKey", @"dir\f.xml", true));
            // fitPath appends a single directory separator, so a file name can be concatenated
            // straight after it.
            Assert.Equal("dir" + Path.DirectorySeparatorChar + "f.xml", SWUtil.fitPath("dir") + "f.xml");
        }

        [Fact]
        public void IsoDatesRoundTripAndRejectOtherFormats()
        {
            DateTime dt = new DateTime(2011, 4, 3, 13, 32, 7);
            string iso = dt.getDateTimeToISOStr();
            Assert.Equal("2011-04-03T13:32:07", iso);
            Assert.True(iso.isISODate());
            Assert.Equal(dt, iso.getDateTimeFromISOString());
            // DateTime equality ignores Kind, so the round trip above cannot show it; a trailing Z
            // is checked separately to yield a UTC value.
            Assert.Equal(DateTimeKind.Utc, "2011-04-03T13:32:07Z".getDateTimeFromISOString().Kind);
            Assert.False("03.04.2011".isISODate());
            // A non-ISO string is not an error: the result is DateTime.MinValue, which callers
            // must test for.
            Assert.Equal(DateTime.MinValue, "03.04.2011".getDateTimeFromISOString());
            // parseISO also accepts a space where the ISO form has T.
            Assert.Equal(dt, SWUtil.parseISO("2011-04-03 13:32:07"));
        }

        [Fact]
        public void TicketsExpireAndNeedTheKey()
        {
            // A ticket only validates with the key that scrambled it and while its timestamp lies
            // within the window given to isTicketValid; one stamped two hours back fails even a
            // window of 60.
            string ticket = SWUtil.scrambleTimestamp(DateTime.Now, "key1", 5);
            Assert.True(SWUtil.isTicketValid(ticket, "key1", 10));
            Assert.False(SWUtil.isTicketValid(ticket, "key2", 10));
            Assert.False(SWUtil.isTicketValid(SWUtil.scrambleTimestamp(DateTime.Now.AddHours(-2), "key1", 5), "key1", 60));
        }

        [Fact]
        public void EncryptDecryptIsAPairAndNeedsThePassPhrase()
        {
            // Every argument except the text must match between Encrypt and Decrypt; the umlauts
            // check that non-ASCII text survives the round trip.
            string cipher = SWsecurity.Encrypt("geheim äöü", "phrase", "saltsalt1", "SHA1", 2, "0123456789abcdef", 256);
            Assert.NotEqual("geheim äöü", cipher);
            Assert.Equal("geheim äöü", SWsecurity.Decrypt(cipher, "phrase", "saltsalt1", "SHA1", 2, "0123456789abcdef", 256));
            // A wrong pass phrase surfaces as a CryptographicException or subclass rather than as
            // garbled text.
            Assert.ThrowsAny<CryptographicException>(() => SWsecurity.Decrypt(cipher, "other", "saltsalt1", "SHA1", 2, "0123456789abcdef", 256));
            // The embedded NUL character checks that the base64 pair keeps control characters
            // intact.
            Assert.Equal("x\0y", PelteLin64.decryptBase64(PelteLin64.encryptBase64("x\0y", "k"), "k"));
        }
    }
}
