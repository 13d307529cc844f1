using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

// Shared by the admin and the portal tests (Portal.Tests links this file).
namespace Admin.Tests
{
    /// <summary>
    /// Sends a request once more when the host answers it with Mono's "Unable to reset abort because no abort was requested"
    /// (a race of fastcgi-mono-server4, about 1 request in 40 after a redirect), or with a page that shows "Thread was being
    /// aborted." (the same race: the abort of an earlier redirect met a page's outgoing call, which showed its message);
    /// after a followed redirect, the GET that met it.
    /// </summary>
    public class HostRaceRetry : DelegatingHandler
    {
        public HostRaceRetry() : base(new HttpClientHandler { CookieContainer = new CookieContainer() }) { }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Uri sent = request.RequestUri;
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!(response.StatusCode == HttpStatusCode.InternalServerError && body.Contains("Unable to reset abort because no abort was requested"))
                && !body.Contains("Thread was being aborted."))
            {
                return response;
            }
            if (request.RequestUri != sent)
            {
                request.Method = HttpMethod.Get;
                request.Content = null;
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
