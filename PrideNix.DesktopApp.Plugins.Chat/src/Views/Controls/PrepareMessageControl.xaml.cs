/*
 * A flyout tab that shows the current patient and offers chat actions: composing a message,
 * starting a chat, sending a predefined template as an SMS, and adding, editing or deleting those
 * templates. The templates are read from storage when the control loads, and the whole list is
 * written back under the same key after each change. Both SetPatient overloads share a load
 * counter, so a patient loaded in the background is applied only if no later call has set a
 * patient in the meantime. Sending a template fills its placeholders from patient and clock
 * values, asks the user for any names left over, and then fills the text a second time.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Controls;
using PrideNix.DesktopApp.Core.Views.Interfaces;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for PrepareMessageControl.xaml
    /// </summary>
    [ApplicationView(UILocation = "PrepareActionFlyout")]
    public partial class PrepareMessageControl : UserControl, ITabView, IOrderedView, INotifyPropertyChanged, IPatientView
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a property setter can call this
        /// without an argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        public PackIconMaterialKind Icon => PackIconMaterialKind.ViewArray;
        public string ViewId => "PrepareChat";

        public string TabToolTip => "Chat";

        public int PreferedPosition => 0;

        public Vm ViewModel { get; set; }

        /// <summary>
        /// Each SetPatient call increments this counter; a background load remembers its own value
        /// and applies its result only while the counter still holds that value.
        /// </summary>
        private int loadCount;

        public PrepareMessageControl()
        {
            InitializeComponent();

            ViewModel = new Vm();
            this.DataContext = ViewModel;
            // Loaded can fire each time the control enters the visual tree, and each time the
            // stored list replaces the current one.
            this.Loaded += PrepareMessageControl_Loaded;
        }

        private async void PrepareMessageControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Whatever ReadData returns is assigned, including null; the add and edit handlers
            // create an empty collection when they find null here.
            ViewModel.PredefinedMessages = await Storage.ReadData<ObservableCollection<PredefinedMessage>>("PredefinedMessages");
        }
        private static Logger _logger = new Logger(typeof(PrepareMessageControl));

        /// <summary>
        /// Binding source for the XAML; the Patient and PredefinedMessages setters raise change
        /// notifications so the bound views refresh.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private PatientDto patient;
            private ObservableCollection<PredefinedMessage> predefinedMessages;

            public event PropertyChangedEventHandler PropertyChanged;

            public PatientDto Patient
            {
                get => patient;
                set
                {
                    patient = value;
                    OnPropertyChanged("Patient");
                    // Bindings on ChatAvailable are told to re-read it whenever the patient
                    // changes.
                    OnPropertyChanged("ChatAvailable");
                }
            }

            /// <summary>
            /// A plain auto-property that raises no change notification; the handlers read it when
            /// they run.
            /// </summary>
            public string AppointmentId { get; set; }
            public ObservableCollection<PredefinedMessage> PredefinedMessages
            {
                get => predefinedMessages;
                set
                {
                    predefinedMessages = value;
                    OnPropertyChanged("PredefinedMessages");
                }
            }
            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public void SetPatient(PatientDto patient, string appointmentId = null)
        {
            // The increment makes any background load still pending from the task overload discard
            // its result, so this direct assignment is not overwritten later.
            ++loadCount;
            ViewModel.Patient = patient;
            ViewModel.AppointmentId = appointmentId;
        }

        public void SetPatient(Task<ApiResponse<PatientDto>> patientTask, string appointmentId = null)
        {
            // A placeholder patient shows at once while the task is awaited.
            ViewModel.Patient = new PatientDto
            {
                Name = "Loading ..."
            };
            // The value after the increment identifies this load: if loadCount was 4, this load is
            // 5, and a later SetPatient that raises the counter to 6 makes this load drop its
            // result.
            var load = ++loadCount;

            Task.Run(async () =>
            {
                var patientResponse = await patientTask;
                // A failed response leaves the placeholder patient in place.
                if (patientResponse.Ok)
                {
                    // The patient arrives on a pool thread, so the assignments go back through the
                    // dispatcher for the bindings. A patient set since then is kept.
                    this.Dispatcher.Invoke(() =>
                    {
                        if (load != loadCount)
                        {
                            return;
                        }
                        ViewModel.Patient = patientResponse.Data;
                        ViewModel.AppointmentId = appointmentId;
                    });
                }
            });
        }

        private void btnComposeMessage_Click(object sender, RoutedEventArgs e)
        {
            var window = new ComposeMessageWindow();
            // The dialog receives the current patient and appointment id and blocks until it is
            // closed.
            window.SetPatient(ViewModel.Patient, ViewModel.AppointmentId);
            window.ShowDialog();
        }

        private async void btnStartChat_Click(object sender, RoutedEventArgs e)
        {
            var communication = await ApplicationController.Instance.GetController<ChatController>().TryStartCommunication(ViewModel.Patient.Id, true);
            // The communication from the chat controller is published as the selected
            // communication through an application event.
            ApplicationController.Instance.FireApplicationEvent(this, new ApplicationEventArgs<Communication>("SelectedCommunicationChanged") { Data = communication });
        }

        private async void btnDefaultMessage_Click(object sender, RoutedEventArgs e)
        {
            // Each template button is bound to its PredefinedMessage, which is taken from the
            // sender's DataContext.
            var message = (sender as Control).DataContext as PredefinedMessage;
            // Maps placeholder names to the values that replace them; more entries are added below
            // from the user's input.
            var messageReplacementList = new Dictionary<string, string>();
            messageReplacementList.Add("Patient.Name", ViewModel.Patient.Name);
            messageReplacementList.Add("Patient.FirstName", ViewModel.Patient.FirstName);
            messageReplacementList.Add("Patient.NextAppointment", ViewModel.Patient.NextAppointmentLabel);
            messageReplacementList.Add("Date", DateTime.Now.ToShortDateString());
            messageReplacementList.Add("Time", DateTime.Now.ToShortTimeString());

            string messageText = message.Template;

            var notFoundList = new Dictionary<string, string>();
            // Matches $(Name) or $(Name{Label}); group 1 holds the name and group 3 the optional
            // label. For example, "$(Room{Room number})" gives "Room" and "Room number", and
            // "$(Date)" gives "Date" and an empty label.
            var rgx = new Regex(@"\$\((.+?)({(.+?)\})?\)");
            messageText = rgx.Replace(messageText, match =>
            {
                var replaceName = match.Groups[1].Value;
                var inputLabel = match.Groups[3].Value;
                if (messageReplacementList.ContainsKey(replaceName))
                {
                    return messageReplacementList[replaceName];
                }
                // Each unknown name is recorded once, with its label or the name itself when there
                // is no label; "$(Room)" used twice gives the single entry Room→Room. The match
                // text stays unchanged so the second pass can fill it.
                if (!notFoundList.ContainsKey(replaceName))
                {
                    notFoundList.Add(replaceName, string.IsNullOrEmpty(inputLabel) ? replaceName : inputLabel);
                }
                return match.Value;
            });

            if (notFoundList.Count > 0)
            {
                var replacementWindow = new PredefinedMessageHelper();
                // The dialog receives pairs of name and label for the values it must ask for.
                replacementWindow.AddReplacementItemRange(notFoundList);
                // Closing or cancelling the dialog sends nothing.
                if (replacementWindow.ShowDialog() != true)
                {
                    return;
                }
                var replacementListResult = replacementWindow.ViewModel.ReplacementItems;
                foreach (var item in replacementListResult)
                {
                    // Existing keys are not overwritten, so the dialog only adds values for names
                    // that were missing.
                    if (!messageReplacementList.ContainsKey(item.Key))
                    {
                        messageReplacementList.Add(item.Key, item.Text);
                    }
                }
                // Second pass over the partly filled text; any name that is still unknown is
                // logged and replaced with "...".
                messageText = rgx.Replace(messageText, match =>
                {
                    var replaceName = match.Groups[1].Value;
                    var inputLabel = match.Groups[3].Value;
                    if (messageReplacementList.ContainsKey(replaceName))
                    {
                        return messageReplacementList[replaceName];
                    } else
                    {
                        _logger.Error(() => $"Impossible to find a match to replace '{replaceName}' in the predefined message {message.Name}. the match was: {match.Value}");
                        return "...";
                    }
                });
            }

            // The communication is started only after the text is complete, so cancelling the
            // dialog never opens one.
            var communication = await ApplicationController.Instance.GetController<ChatController>().TryStartCommunication(ViewModel.Patient.Id, true);

            // The send is not awaited, so the selection event below fires without waiting for it;
            // the office id is null when no office is set.
            communication.SendMessageAsync(messageText, null, "SMS", null, ApplicationController.Instance.Office?.Id);

            ApplicationController.Instance.FireApplicationEvent(this, new ApplicationEventArgs<Communication>("SelectedCommunicationChanged") { Data = communication });
        }

        private async void AddPredefinedMessage_Click(object sender, RoutedEventArgs e)
        {
            var addMessageWindow = new AddPredefinedMessageWindow();
            // The dialog result is not checked; the entry is kept only when it has both a name and
            // a template.
            addMessageWindow.ShowDialog();
            var predefinedMessage = addMessageWindow.ViewModel;
            if (string.IsNullOrEmpty(predefinedMessage.Name))
            {
                return;
            }
            if (string.IsNullOrEmpty(predefinedMessage.Template))
            {
                return;
            }
            if (ViewModel.PredefinedMessages == null)
            {
                ViewModel.PredefinedMessages = new ObservableCollection<PredefinedMessage>();
            }
            // Names are unique: a name that already exists overwrites that entry's template
            // instead of adding a second entry.
            var existentItem = ViewModel.PredefinedMessages.ToList().Find(m => m.Name == predefinedMessage.Name);
            if (existentItem == null)
            {
                ViewModel.PredefinedMessages.Add(predefinedMessage);
            }
            else
            {
                existentItem.Template = predefinedMessage.Template;
            }
            // The whole list is written under the same key that is read when the control loads.
            await Storage.StoreData("PredefinedMessages", ViewModel.PredefinedMessages);

        }

        private async void menuEditPredefinedMessage_Click(object sender, RoutedEventArgs e)
        {
            var predefinedMessage = (sender as Control).DataContext as PredefinedMessage;
            // The dialog edits the list's own object, so its changes are already in the in-memory
            // list even when the checks below return without storing them.
            new AddPredefinedMessageWindow
            {
                ViewModel = predefinedMessage
            }.ShowDialog();
            if (string.IsNullOrEmpty(predefinedMessage.Name))
            {
                return;
            }
            if (string.IsNullOrEmpty(predefinedMessage.Template))
            {
                return;
            }
            if (ViewModel.PredefinedMessages == null)
            {
                ViewModel.PredefinedMessages = new ObservableCollection<PredefinedMessage>();
            }
            // The entry edited in the dialog is looked up itself, so a renamed template never
            // writes its text into another template that has the new name.
            var existentItem = ViewModel.PredefinedMessages.ToList().Find(m => m == predefinedMessage);
            // Reached when the list was null and was just recreated, so the edited entry is added
            // to the new list.
            if (existentItem == null)
            {
                ViewModel.PredefinedMessages.Add(predefinedMessage);
            }
            else
            {
                existentItem.Template = predefinedMessage.Template;
            }
            // As when a template is added, the name holds one template: an earlier one with the
            // new name is replaced by the renamed one.
            foreach (var other in ViewModel.PredefinedMessages.Where(m => m != predefinedMessage && m.Name == predefinedMessage.Name).ToList())
            {
                ViewModel.PredefinedMessages.Remove(other);
            }
            // The list is stored after any duplicate names have been removed.
            await Storage.StoreData("PredefinedMessages", ViewModel.PredefinedMessages);
        }

        private async void menuDeletePredefinedMessage_Click(object sender, RoutedEventArgs e)
        {
            var message = (sender as Control).DataContext as PredefinedMessage;
            // Only an entry that is present is removed, but the list is stored either way.
            if (ViewModel.PredefinedMessages.Contains(message))
            {
                ViewModel.PredefinedMessages.Remove(message);
            }
            await Storage.StoreData("PredefinedMessages", ViewModel.PredefinedMessages);
        }

        private async void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            // The patient is fetched again by id; when the response is not Ok, no window is shown.
            var context = await ApplicationController.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(ViewModel.Patient.Id, true);
            if (context.Ok)
            {
                var window = new ClientContextWindow
                {
                    ViewModel = { ClientContext = context.Data },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = ApplicationController.Instance.MainWindow as Window
                };
                // The window opens modally, centred on the main window, which owns it.
                window.ShowDialog();
            }
        }
    }
}
