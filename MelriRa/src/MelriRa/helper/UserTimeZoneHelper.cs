/*
 * Converts server timestamps into a logged-in user's time zone and date format, taking every
 * setting from the session. Each of the three methods reads the same two session items: the
 * company time zone (default "UTC") is the source zone, and the user's time zone (default the
 * server's local standard-time name) is the target. GetUserTime and GetUserDate return formatted
 * strings, while GetUserTimeForNoticeGrid returns the converted DateTime. When a zone is unknown
 * or invalid, they write to the console and return the input unconverted.
 */
using MelriRa;
using System;
using System.Web.SessionState;
using SelvaLix.Domain.Entities;
namespace MelriRa.helper
{
    public class UserTimeZoneHelper
    {
        public static string GetUserTime(HttpSessionState Session, DateTime serverTime)
        {
            var userFormat = "yyyy-MM-dd HH:mm:ss";
            try
            {
                // This is a direct cast, so a session value of another type throws
                // InvalidCastException, which is not caught here; the company item uses as and
                // simply becomes null instead.
                var users = (LPWebFrontend)Session["LPWebFrontend"];
                var cmpany = Session["CompanyInformation"] as CompanyInformation;
                var userTz = TimeZone.CurrentTimeZone.StandardName;
                var cmpanyTz = "UTC";
                // The format and the target zone change only when a logged-in user has a non-empty
                // Timezone; DateFormat is taken in that same case.
                if (users?.userloggedin != null && !string.IsNullOrEmpty(users.userloggedin.User.Timezone))
                {
                    // Upper-case tokens are mapped to .NET patterns, so "DD.MM.YYYY" becomes
                    // "dd.MM.yyyy HH:mm:ss"; MM already means month in .NET, so it is left as it
                    // is.
                    userFormat = users.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd") + " HH:mm:ss";
                    userTz = users.userloggedin.User.Timezone;
                }

                if (cmpany != null && !string.IsNullOrEmpty(cmpany.Timezone))
                {
                    cmpanyTz = cmpany.Timezone;
                }
                // ConvertTime rejects a Local-kind value unless the source zone is local, and a
                // Utc-kind value unless the source zone is UTC. Marking the value Unspecified
                // makes it read as wall-clock time in the company zone. For example, 10:00 with
                // company zone UTC and a user zone at UTC+2 gives 12:00.
                serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified);
                var userDatetime = TimeZoneInfo.ConvertTime(serverTime, TimeZoneInfo.FindSystemTimeZoneById(cmpanyTz), TimeZoneInfo.FindSystemTimeZoneById(userTz));
                return userDatetime.ToString(userFormat);
            }
            catch (TimeZoneNotFoundException)
            {
                Console.WriteLine("The registry does not define the Standard Time zone.");
            }
            catch (InvalidTimeZoneException)
            {
                Console.WriteLine("Registry data on the  STandard Time zone has been corrupted.");
            }

            // This is reached only after a caught zone exception. The time is unconverted, but if
            // the user branch already ran, it is printed in the user's format. Any other exception
            // propagates to the caller.
            return serverTime.ToString(userFormat);
        }
        public static string GetUserDate(HttpSessionState Session, DateTime serverTime)
        {
            var userFormat = "yyyy-MM-dd";
            try
            {
                var users = (LPWebFrontend)Session["LPWebFrontend"];
                var cmpany = Session["CompanyInformation"] as CompanyInformation;
                var userTz = TimeZone.CurrentTimeZone.StandardName;
                var cmpanyTz = "UTC";
                if (users?.userloggedin != null && !string.IsNullOrEmpty(users.userloggedin.User.Timezone))
                {
                    // The token mapping is the same as in GetUserTime, but without the time-of-day
                    // suffix.
                    userFormat = users.userloggedin.User.DateFormat.Replace("YYYY", "yyyy").Replace("DD", "dd");
                    userTz = users.userloggedin.User.Timezone;
                }

                if (cmpany != null && !string.IsNullOrEmpty(cmpany.Timezone))
                {
                    cmpanyTz = cmpany.Timezone;
                }

                serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified);
                var userDatetime = TimeZoneInfo.ConvertTime(serverTime, TimeZoneInfo.FindSystemTimeZoneById(cmpanyTz), TimeZoneInfo.FindSystemTimeZoneById(userTz));
                return userDatetime.ToString(userFormat);
            }
            catch (TimeZoneNotFoundException)
            {
                Console.WriteLine("The registry does not define the Standard Time zone.");
            }
            catch (InvalidTimeZoneException)
            {
                Console.WriteLine("Registry data on the  STandard Time zone has been corrupted.");
            }
            return serverTime.ToString(userFormat);
        }

        public static DateTime GetUserTimeForNoticeGrid(HttpSessionState Session, DateTime serverTime)
        {
            try
            {
                var users = (LPWebFrontend)Session["LPWebFrontend"];
                var cmpany = Session["CompanyInformation"] as CompanyInformation;
                var userTz = TimeZone.CurrentTimeZone.StandardName;
                var cmpanyTz = "UTC";
                if (users?.userloggedin != null && !string.IsNullOrEmpty(users.userloggedin.User.Timezone))
                {
                    userTz = users.userloggedin.User.Timezone;
                }

                if (cmpany != null && !string.IsNullOrEmpty(cmpany.Timezone))
                {
                    cmpanyTz = cmpany.Timezone;
                }
                serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified);
                var userDatetime = TimeZoneInfo.ConvertTime(serverTime, TimeZoneInfo.FindSystemTimeZoneById(cmpanyTz), TimeZoneInfo.FindSystemTimeZoneById(userTz));

                return userDatetime;
            }
            catch (TimeZoneNotFoundException)
            {
                Console.WriteLine("The registry does not define the Standard Time zone.");
            }
            catch (InvalidTimeZoneException)
            {
                Console.WriteLine("Registry data on the  STandard Time zone has been corrupted.");
            }
            // The input value comes back unchanged, differing at most in Kind if SpecifyKind
            // already ran.
            return serverTime;
        }
    }
}
