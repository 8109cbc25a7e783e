/*
 * Checks connectivity at three levels: the Windows wininet connected state, whether any network
 * interface is up, and whether a named host resolves and answers a ping. IsOnline chains the
 * wininet check with IsHostUp, and IsHostUp checks HasConnection between resolving and pinging.
 * The methods are static and keep no state apart from a shared logger that records resolve and
 * ping failures.
 */
using PrideNix.DesktopApp.Core.Logging;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace PrideNix.DesktopApp.Core.Utils {
    public class ConnectionStatusUtils {
        private static Logger _logger = new Logger(typeof(ConnectionStatusUtils));

        /// <summary>
        /// Imported from the Windows wininet library, so this check depends on Windows; the second
        /// argument is reserved and passed as 0.
        /// </summary>
        [DllImport("wininet.dll")]

        private extern static bool InternetGetConnectedState(out int description, int reservedValue);

        public static bool IsInternetAvailable() {
            int descr;
            // The connection-type flags written to descr are discarded; only the boolean result is
            // used.
            return InternetGetConnectedState(out descr, 0);
        }

        public static bool HasConnection() {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static bool IsOnline(string host) {
            // The && short-circuits, so the host is neither resolved nor pinged when wininet
            // reports no connection.
            return IsInternetAvailable() && IsHostUp(host);
        }

        /// <summary>
        /// Resolves the host, then pings only its first address. Returns false when DNS yields no
        /// address or fails, no network interface is up, the reply is null, or the ping throws.
        /// </summary>
        public static bool IsHostUp(string host) {
            bool heyLooksWeHavePing = true;

            IPAddress addr;
            try {
                // An empty address list yields null, which is handled below; only SocketException
                // is caught, so other exceptions from GetHostEntry reach the caller.
                addr = Dns.GetHostEntry(host)?.AddressList?.FirstOrDefault();
            }
            catch (System.Net.Sockets.SocketException sex) {
                _logger.Error(sex, "resolve host " + host + " ");
                return false;
            }
            if (addr == null) {
                _logger.Error("Can't find address for " + host + ".");
                return false;
            }
            

            // Time to live of 128 hops, with fragmentation disallowed.
            var pingOptions = new PingOptions(128, true);
            using (Ping pinger = new Ping()) {
                var buffer = new byte[32];
                // With no network interface up, the ping is skipped and control falls through to
                // return false.
                if (HasConnection()) {
                    var pingSuccessful = false;
                    // Runs exactly once, so a single probe is sent.
                    for (int i = 0; i < 1; i++) {
                        try {
                            // Waits up to 1000 ms with a 32-byte zero-filled payload.
                            var reply = pinger.Send(addr,
                                1000,
                                buffer,
                                pingOptions);

                            if (reply != null) {
                                switch (reply?.Status) {
                                    case IPStatus.Success:
                                        pingSuccessful |= heyLooksWeHavePing;
                                        break;
                                    // A timeout counts as up because heyLooksWeHavePing is always
                                    // true, so a resolvable host that drops ICMP is reported
                                    // reachable; any other status leaves the result false.
                                    case IPStatus.TimedOut:
                                        _logger.Warn("ping host " + host + " timed out. Assuming it is blocking out ping probs.");
                                        pingSuccessful |= heyLooksWeHavePing;
                                        break;
                                    default:
                                        pingSuccessful = pingSuccessful; //no-op
                                        break;
                                }
                            }
                            else {
                                return false;
                            }
                        }
                        catch (PingException pex) {
                            _logger.Error(pex, "ping host " + host + " ");
                            return false;
                        }
                        catch (System.Net.Sockets.SocketException sex) {
                            _logger.Error(sex, "ping host " + host + " ");
                            return false;
                        }
                        
                        
                    }

                    return pingSuccessful;
                }
            }
            return false;
        }
    }
}
