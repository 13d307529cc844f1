/*
 * Delivers Identity messages, such as two-factor codes, as HTML email through
 * SendHtmlFormattedEmail. The sending happens before the already completed task is returned.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security.DataProtection;
using BririFen.Models;
using System.Net.Mail;
using System.Threading.Tasks;

namespace BririFen
{
    public class EmailService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            Helpers.SendHtmlEmailHelper.SendHtmlFormattedEmail(message.Subject, message.Body, message.Destination);
            return Task.FromResult(0);
        }
    }
}
