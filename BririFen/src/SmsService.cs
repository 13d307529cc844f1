/*
 * Accepts Identity SMS messages, sends nothing and returns an already completed task.
 */
using Microsoft.AspNet.Identity;
using System.Threading.Tasks;

namespace BririFen
{
    public class SmsService : IIdentityMessageService
    {
        public Task SendAsync(IdentityMessage message)
        {
            // Plug in your SMS service here to send a text message.
            return Task.FromResult(0);
        }
    }
}
