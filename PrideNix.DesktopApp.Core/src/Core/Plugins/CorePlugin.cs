using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Utils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Plugins
{
    /// <summary>
    /// The Core assembly's own plugin: through it Core's apis, controllers and views load. It
    /// initializes itself at level -1, before any login, and stays available whatever the server
    /// allows. On every application tick it refreshes the practice's counts that the tiles show.
    /// </summary>
    [ExportPlugin(typeof(IPlugin), "CorePlugin")]
    public class CorePlugin : PluginBase, INotifyPropertyChanged
    {
        private static Logger _logger = new Logger(typeof(CorePlugin));

        private string _totalAppointmentsToday;
        private string _totalAppointmentsRemaining;
        private string _numberOfClients;
        private string _totalFutureConfirmations;
        private string _totalConfirmationsToday;
        private string _numberOfOlsRequests7d;
        private string _numberOfOlsRequests1d;

        public CorePlugin()
        {
            // Every application event reaches this handler; the ApplicationEventFilter attribute
            // on it names ApplicationTick as the one it is meant for.
            ApplicationController.Instance.ApplicationEvent += ApplicationController_ApplicationEvent;
        }

        public override int InitLevel => -1;

        /// <summary>
        /// The setter discards its value, so nothing can switch this plugin off.
        /// </summary>
        public override bool Available { get => true; set { } }

        /// <summary>
        /// Counts are kept as the text the server sends and shown as received. Set raises
        /// PropertyChanged only when that text actually changes.
        /// </summary>
        public string TotalAppointmentsToday { get => _totalAppointmentsToday; private set => Set(ref _totalAppointmentsToday, value); }
        public string TotalAppointmentsRemaining { get => _totalAppointmentsRemaining; private set => Set(ref _totalAppointmentsRemaining, value); }
        public string NumberOfClients { get => _numberOfClients; private set => Set(ref _numberOfClients, value); }
        public string TotalFutureConfirmations { get => _totalFutureConfirmations; private set => Set(ref _totalFutureConfirmations, value); }
        public string TotalConfirmationsToday { get => _totalConfirmationsToday; private set => Set(ref _totalConfirmationsToday, value); }
        public string NumberOfOlsRequests7d { get => _numberOfOlsRequests7d; private set => Set(ref _numberOfOlsRequests7d, value); }
        public string NumberOfOlsRequests1d { get => _numberOfOlsRequests1d; private set => Set(ref _numberOfOlsRequests1d, value); }

        /// <summary>
        /// True when the internet is reachable and the api server answers.
        /// </summary>
        public bool CheckOnlineStatus()
        {
            return ConnectionStatusUtils.IsOnline(ApplicationController.Instance.GetServerHostName());
        }

        [ApplicationEventFilter("ApplicationTick")]
        private async void ApplicationController_ApplicationEvent(object sender, ApplicationEventArgs args)
        {
            try
            {
                await RefreshStatisticsAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Reads the counts while a session is open; a call that fails keeps the previous values.
        /// </summary>
        public async Task RefreshStatisticsAsync()
        {
            var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
            // Without the api or an access token there is no session, and all seven counts keep
            // their previous values.
            if (api == null || ApplicationController.Instance.ConnectionData?.Token?.AccessToken == null)
            {
                return;
            }
            // The four calls run one after another. If one throws, the counts already set stay
            // updated, the remaining calls are skipped, and the exception reaches the caller.
            var appointments = await api.GetAppointmentStatistics();
            if (appointments.Ok && appointments.Data != null)
            {
                TotalAppointmentsToday = appointments.Data.totalToday;
                TotalAppointmentsRemaining = appointments.Data.remaining;
            }
            var clients = await api.GetClientStatistics();
            if (clients.Ok && clients.Data != null)
            {
                NumberOfClients = clients.Data.value;
            }
            var confirmations = await api.GetConfirmationStatistics();
            if (confirmations.Ok && confirmations.Data != null)
            {
                TotalFutureConfirmations = confirmations.Data.totalFuture;
                TotalConfirmationsToday = confirmations.Data.totalToday;
            }
            var olsRequests = await api.GetOlsStatistics();
            // Both OLS counts come from the nested period object, so it must be present as well as
            // Data.
            if (olsRequests.Ok && olsRequests.Data?.numberOfRequestsPerPeriod != null)
            {
                NumberOfOlsRequests7d = olsRequests.Data.numberOfRequestsPerPeriod._7d;
                NumberOfOlsRequests1d = olsRequests.Data.numberOfRequestsPerPeriod._1d;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set(ref string field, string value, [CallerMemberName] string property = null)
        {
            // Strings compare by value, so a refresh that returns the same text raises no event.
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
