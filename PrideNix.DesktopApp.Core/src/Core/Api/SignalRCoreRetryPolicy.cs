/*
 * Supplies the SignalR automatic-reconnect delays. A poll every 5 seconds for retry counts 0 to 11
 * covers the first minute, after which retries run every 60 seconds with no cap.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;

namespace PrideNix.DesktopApp.Core.Api
{
    using PrideNix.DesktopApp.Core.Logging;

    public class SignalRCoreRetryPolicy : IRetryPolicy
    {
        private static readonly Logger s_logger = new Logger(typeof(SignalRCoreRetryPolicy));

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            s_logger.Warn($"Retrying SignalRCore #{retryContext.PreviousRetryCount} with reason {retryContext.RetryReason?.Message}");

            // A null return tells the SignalR client to stop reconnecting, and the hub's Closed
            // event then fires.
            if (retryContext.RetryReason == null)
                return null;

            // Retry every 5 seconds for the first minute, then every minute
            return retryContext.PreviousRetryCount < 12 ? TimeSpan.FromSeconds(5) : TimeSpan.FromSeconds(60);
        }
    }
}
