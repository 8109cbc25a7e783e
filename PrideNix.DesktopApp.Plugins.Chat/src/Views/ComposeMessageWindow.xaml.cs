/*
 * Composes a text message, with an optional image, to one patient. The caller sets the patient
 * through SetPatient, either directly or from a pending API call. When the window loads, message
 * templates and MMS authorization are fetched in the background. Choosing a template in Vm asks
 * the API to build the message text. The send button starts or reuses a conversation with the
 * patient, sends the message, announces that conversation to the rest of the application and
 * closes the window. Vm turns the patient, phone, text, image and authorization into the enabled
 * states and labels the buttons bind to, and raises change notices for each one whose inputs
 * changed.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ContextMain = PrideNix.DesktopApp.Core.Controllers.ApplicationController;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for ComposeMessageWindow.xaml
    /// </summary>
    public partial class ComposeMessageWindow : MahApps.Metro.Controls.MetroWindow
    {
        public Vm ViewModel { get; private set; }
        public ComposeMessageWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ViewModel = new Vm();
            DataContext = ViewModel;
            // PreviewKeyDown tunnels from the window down to the focused control, so Escape closes
            // the window even when a text box has focus.
            PreviewKeyDown += ComposeMessageWindow_PreviewKeyDown;
            Loaded += ComposeMessageWindow_Loaded;
        }
        /// <summary>
        /// The appointment id is later passed to BuildMessageText when a template is chosen, so set
        /// it before a template is picked.
        /// </summary>
        public void SetPatient(PatientDto patient, string appointmentId = null)
        {
            ViewModel.Patient = patient;
            ViewModel.AppointmentId = appointmentId;
        }

        /// <summary>
        /// The placeholder patient named "Loading ..." is shown until the task finishes. If the
        /// response is not Ok, the placeholder stays and AppointmentId is left as it was.
        /// </summary>
        public void SetPatient(Task<ApiResponse<PatientDto>> patientTask, string appointmentId = null)
        {
            ViewModel.Patient = new PatientDto { Name = "Loading ..."};

            Task.Run(async () =>
            {
                var patientResponse = await patientTask;
                if (patientResponse.Ok)
                {
                    // The awaited result arrives on a pool thread, so the view model is updated
                    // through the window's Dispatcher, which owns the bound controls.
                    Dispatcher.Invoke(() =>
                    {
                        ViewModel.Patient = patientResponse.Data;
                        ViewModel.AppointmentId = appointmentId;
                    });
                }
            });
        }

        /// <summary>
        /// Because the method is async void, callers cannot wait for it. A response that is not Ok
        /// leaves MessageTemplates unchanged, which is null on first load.
        /// </summary>
        public async void LoadTemplates()
        {
            var response = await ContextMain.Instance.GetApi<AmProviderServicesApi>().GetMessageTemplates();
            if (response.Ok)
            {
                ViewModel.MessageTemplates = response.Data;
            }
        }

        /// <summary>
        /// Assigning the result also raises ButtonUploadImageEnabled, so the upload button follows
        /// the authorization.
        /// </summary>
        public async void LoadMmsAuthorization()
        {
            ViewModel.IsMmsAuthorized = await ContextMain.Instance.GetPlugin<Plugins.Chat.ChatPlugin>().IsMmsAuthorized();
        }


        /// <summary>
        /// Both loaders are started from a pool thread and are not awaited, so they run side by
        /// side and the Loaded handler returns at once.
        /// </summary>
        private void ComposeMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                LoadTemplates();
                LoadMmsAuthorization();
            });
        }

        private void ComposeMessageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// The message goes to the selected phone's raw address on the "SMS" channel, with
        /// ImagePath (null when no image is chosen) and the current office id if there is one.
        /// SendMessageAsync is not awaited, so the window closes without waiting for delivery.
        /// </summary>
        private async void btnSendTextMessage_Click(object sender, RoutedEventArgs e)
        {
            var communication = await ContextMain.Instance.GetController<ChatController>().TryStartCommunication(ViewModel.Patient.Id, true);
            communication.SendMessageAsync(ViewModel.MessageText, ViewModel.SelectedPhone.RecipientAddressRaw, "SMS", ViewModel.ImagePath, ContextMain.Instance.Office?.Id);
            // Other views listen for "SelectedCommunicationChanged" so the new or reused
            // conversation becomes the active one.
            ContextMain.Instance.FireApplicationEvent(this, new ApplicationEventArgs<Plugins.Chat.Views.ViewModels.Communication>("SelectedCommunicationChanged")
            {
                Data = communication
            });
            this.Close();
        }

        private async void btnVirtualVisit_Click(object sender, RoutedEventArgs e)
        {
            // The full patient record is fetched again before the visit window opens. On a null
            // response or one that is not Ok, nothing opens.
            var thisClient = ViewModel?.Patient;

            var patientData = await ContextMain.Instance.GetApi<AmProviderServicesApi>().GetPatientAsync(thisClient.Id, true);
            if (patientData != null && patientData.Ok)
            {
                var patientWindow = new InstantPrivateVisit();
                patientWindow.ViewModel.ClientContext = patientData.Data;
                patientWindow.Show();
            }
        }

        /// <summary>
        /// View model for the compose form. Setting a property raises its own change notice and the
        /// notices of any derived button or link property that reads it.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private PatientDto patient;
            private string _appointmentId;
            private List<MessageTemplate> _messageTemplates;
            private MessageTemplate _selectedMessageTemplate;
            /// <summary>
            /// The text starts empty rather than null, so ButtonSendMessageEnabled is false until
            /// text is typed or built from a template.
            /// </summary>
            string _messageText = string.Empty;
            private string _imagePath;
            private PhoneInfoDto _selectedPhone;
            private bool _isMmsAuthorized;
            /// <summary>
            /// Counts template text requests, so ComposeMessage can tell whether a newer request
            /// has started since it began.
            /// </summary>
            private int loadCount;

            public PatientDto Patient
            {
                get => patient;
                set
                {
                    patient = value;
                    OnPropertyChanged();
                }
            }
            public string AppointmentId
            {
                get => _appointmentId;
                set
                {
                    _appointmentId = value;
                    OnPropertyChanged();
                }
            }
            public List<MessageTemplate> MessageTemplates
            {
                get => _messageTemplates;
                set
                {
                    _messageTemplates = value;
                    OnPropertyChanged();
                }
            }
            /// <summary>
            /// Choosing a different template starts ComposeMessage without waiting for it. Choosing
            /// the same template again does nothing.
            /// </summary>
            public MessageTemplate SelectedMessageTemplate
            {
                get => _selectedMessageTemplate; set
                {
                    if (_selectedMessageTemplate != value)
                    {
                        _selectedMessageTemplate = value;
                        OnPropertyChanged();
                        _ = ComposeMessage();
                    }
                }
            }
            /// <summary>
            /// Raising the two derived properties here keeps the send button's enabled state and
            /// label in step with every edit.
            /// </summary>
            public string MessageText
            {
                get => _messageText;
                set
                {
                    if (_messageText != value)
                    {
                        _messageText = value;
                        OnPropertyChanged();
                        OnPropertyChanged(nameof(ButtonSendMessageEnabled));
                        OnPropertyChanged(nameof(ButtonSendTextContent));

                    }
                }
            }
            public string ImagePath
            {
                get => _imagePath;
                set
                {
                    if (_imagePath != value)
                    {
                        _imagePath = value;
                        OnPropertyChanged();
                        OnPropertyChanged(nameof(LinkClearImageIsVisible));
                    }
                }
            }

            /// <summary>
            /// The selected phone drives three derived properties, so all three are raised when it
            /// changes.
            /// </summary>
            public PhoneInfoDto SelectedPhone
            {
                get => _selectedPhone; set
                {
                    if (_selectedPhone != value)
                    {
                        _selectedPhone = value;
                        OnPropertyChanged();
                        OnPropertyChanged(nameof(ButtonSendMessageEnabled));
                        OnPropertyChanged(nameof(ButtonUploadImageEnabled));
                        OnPropertyChanged(nameof(ButtonSendTextContent));

                    }
                }
            }

            /// <summary>
            /// For example, with a phone whose CanSendText is false, the label becomes that phone's
            /// CanSendTextLabel. With no phone selected, or one that can text, the label reads
            /// "Send Text Message".
            /// </summary>
            public string ButtonSendTextContent
            {
                get
                {
                    string response = "Send Text Message";
                    if (SelectedPhone != null && !SelectedPhone.CanSendText)
                    {
                        response = SelectedPhone.CanSendTextLabel;
                    }
                    return response;

                }
            }

            public bool IsMmsAuthorized
            {
                get => _isMmsAuthorized;
                set
                {
                    if (_isMmsAuthorized != value)
                    {
                        _isMmsAuthorized = value;
                        OnPropertyChanged();
                        OnPropertyChanged(nameof(ButtonUploadImageEnabled));
                    }
                }
            }

            /// <summary>
            /// Upload is enabled only when MMS is authorized and the selected phone can text. With
            /// no phone selected, it stays disabled.
            /// </summary>
            public bool ButtonUploadImageEnabled
            {
                get
                {
                    if (IsMmsAuthorized)
                    {
                        return _selectedPhone?.CanSendText ?? false;

                    }
                    return false;
                }
            }
            /// <summary>
            /// For example, text "Hi" with a phone that can text gives true. Empty text, no phone,
            /// or a phone that cannot text gives false.
            /// </summary>
            public bool ButtonSendMessageEnabled
            {
                get
                {
                    bool canSendText = _selectedPhone != null ? _selectedPhone.CanSendText : false;

                    return !string.IsNullOrEmpty(MessageText) && canSendText;
                }
            }

            /// <summary>
            /// The clear-image link shows only while an image path is set.
            /// </summary>
            public System.Windows.Visibility LinkClearImageIsVisible
            {
                get
                {
                    if (!string.IsNullOrEmpty(ImagePath))

                        return System.Windows.Visibility.Visible;
                    else
                        return System.Windows.Visibility.Collapsed;
                }
            }


            /// <summary>
            /// Each call takes the next number from loadCount before awaiting. For example, if
            /// template A is chosen (load 1) and then template B (load 2), A's reply arriving later
            /// sees 1 != 2 and is dropped. The call reads patient.Id, so Patient must be set before
            /// a template is chosen.
            /// </summary>
            async Task ComposeMessage()
            {
                var load = ++loadCount;
                var messageTextResponse = await ContextMain.Instance.GetApi<AmProviderServicesApi>().BuildMessageText(SelectedMessageTemplate.Id, AppointmentId, patient.Id);
                // The text of a template chosen since then is the one kept.
                if (load != loadCount)
                {
                    return;
                }
                if (messageTextResponse.Ok)
                {
                    // Content is preferred, then Message, then empty text. Going through the
                    // MessageText setter also refreshes the send button state.
                    MessageText = messageTextResponse.Data?.Content ?? messageTextResponse.Data?.Message ?? string.Empty;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the name of the calling property when no name is passed.
            /// </summary>
            protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The dialog reopens after a file larger than 512000 bytes is rejected. The loop ends when
        /// a file is accepted or the dialog is cancelled.
        /// </summary>
        private void btnSelectImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Environment.GetFolderPath(
                                  Environment.SpecialFolder.UserProfile);
            openFileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";

            bool repeatHandle = false;
            do
            {
                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    FileInfo selectedFile = new FileInfo(openFileDialog.FileName);

                    if (selectedFile.Length > 512000)
                    {
                        MessageBox.Show("Image not allowed. Max size allowed is 512 KB.", "Send MMS", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        ViewModel.ImagePath = openFileDialog.FileName;
                        // The user profile folder part of the path is replaced with "...". For
                        // example, "<profile>\Pictures\a.png" is shown as "...\Pictures\a.png".
                        btnSelectImage.Content = openFileDialog.FileName.Replace(openFileDialog.InitialDirectory, "...");
                        repeatHandle = true;
                    }
                }
                else
                {
                    // Cancelling ends the loop and keeps any image chosen earlier.
                    repeatHandle = true;
                }
            }
            while (!repeatHandle);


        }
        /// <summary>
        /// Clearing the path also hides the clear link through the ImagePath notice, and resets the
        /// button label to its empty "..." form.
        /// </summary>
        private void btnClearImage_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ImagePath = null;
            btnSelectImage.Content = "...";

        }
    }
}
