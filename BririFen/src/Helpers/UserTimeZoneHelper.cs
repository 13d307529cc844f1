using log4net;
using Microsoft.AspNet.Identity;
using BririFen.Models;
using PelteLinMySQL.NET;
using System;
using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Management;
using System.Web.Security;
using SelvaLix.Domain.Services;

namespace BririFen.Helpers
{
    /// <summary>
    /// Returns user time 
    /// </summary>
    public class UserTimeZoneHelper
    {
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); // this is a log4net object that will handle logging errors with mail,etc, while customers are using our portal
        private static string con = ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
        /// <summary>
        /// serverTime is taken to be in the company time zone, not UTC or server local time. Only
        /// the two time zone exceptions are caught, so other errors reach the caller.
        /// </summary>
        public static string GetUserTime(DateTime serverTime,string userTimezone, string dateFormat)
        {
            string returnDateTime;

            //For date display - to user time
            try
            {
                //GET company timezone
                string CompanyTimeZone = SelvaLix.Domain.Services.CompanyInformationService.getCompanyTimezone(con);               
                //Convert current time with user time zone
                serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Unspecified);
                DateTime dt = TimeZoneInfo.ConvertTime(serverTime, TimeZoneInfo.FindSystemTimeZoneById(CompanyTimeZone), TimeZoneInfo.FindSystemTimeZoneById(userTimezone)); //TimeZoneInfo.Local.Id would get the server timezone - if conversion needed
                returnDateTime = dt.ToString(dateFormat);
            }
            catch (TimeZoneNotFoundException)
            {
                log.Error("The registry does not define the Standard Time zone.");
                // On a zone lookup failure the unconverted time is returned in the default format,
                // ignoring dateFormat.
                returnDateTime = serverTime.ToString();
            }
            catch (InvalidTimeZoneException)
            {
                log.Error("Registry data on the  STandard Time zone has been corrupted.");
                returnDateTime = serverTime.ToString();
            }
            return returnDateTime;
        }
    }
}
