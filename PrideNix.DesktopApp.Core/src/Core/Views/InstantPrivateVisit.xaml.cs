/*
 * Shows a window that starts an instant virtual visit for the client held in
 * ViewModel.ClientContext. The Create button sends that client and the chosen pet to the provider
 * services API. If the response carries a non-empty virtualVisitUrl, the URL is opened with
 * Process.Start; every other outcome shows one error message. The nested Vm raises change
 * notifications so the bound view follows the client and the pet selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using MahApps.Metro.Controls;

namespace PrideNix.DesktopApp.Core.Views
{
    /// <summary>
    /// Interaction logic for InstantPrivateVisit.xaml
    /// </summary>
    public partial class InstantPrivateVisit : MetroWindow
    {
        public Vm ViewModel { get; set; }

        public InstantPrivateVisit()
        {
            InitializeComponent();
            // The view model is created once and set as DataContext; assigning a new ViewModel
            // later would not change the DataContext.
            ViewModel = new Vm();
            DataContext = ViewModel;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The window is disabled during the request and re-enabled in finally, even when the API
        /// call throws. successful becomes true only after a URL is launched, so a null client, no
        /// matching pet, a failed response or a missing or empty virtualVisitUrl all end in the
        /// same error box.
        /// </summary>
        private async void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            var client = ViewModel?.ClientContext;

            var successful = false;
            IsEnabled = false;

            try
            {
                if (client != null)
                {
                    var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
                    var clientId = client.Id;
                    var pet = client.Pets.FirstOrDefault();
                    // The first pet is the default, but a set SelectedPetId overrides it: an id
                    // that matches none of the client's pets leaves pet null, and no request is
                    // sent.
                    if (ViewModel?.SelectedPetId != null)
                    {
                        pet = client.Pets.FirstOrDefault(p => p.Id == ViewModel?.SelectedPetId);
                    }

                    var payload = new VirtualVisitPayload();
                    payload.id = clientId;
                    payload.name = client.Name;
                    payload.firstName = client.FirstName;
                    payload.email = client.Email;
                    payload.cellPhone = client.CellPhone;
                    payload.petInfo = new VirtualVisitPetInfo();

                    if (pet != null)
                    {
                        payload.petInfo.id = pet.Id;
                        payload.petInfo.Name = pet.Name;
                        // The client's Id is sent both as the clientId query value and as payload.id.
                        var response = await api.BuildInstantVirtualVisit(clientId, pet.Id, payload);
                        if (response.Ok)
                        {
                            IDictionary<string, object> data = response.Data;
                            if (data != null && data.ContainsKey("result"))
                            {
                                // The as casts turn any shape other than a string-keyed dictionary
                                // or string into null, which falls through to the error message.
                                var instantPrivateVisitResult = data["result"] as IDictionary<string, object>;
                                if (instantPrivateVisitResult != null && instantPrivateVisitResult.ContainsKey("virtualVisitUrl"))
                                {
                                    var url = instantPrivateVisitResult["virtualVisitUrl"] as string;
                                    if (!string.IsNullOrEmpty(url))
                                    {
                                        Process.Start(url);
                                        successful = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (!successful)
                {
                    MessageBox.Show("Error creating virtual private visit");
                }
            }
            finally
            {
                IsEnabled = true;
            }
        }


        /// <summary>
        /// Holds the client shown in the window and the id of the chosen pet; setting ClientContext
        /// also resets the pet choice.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private PatientDto clientContext;
            private string selectedPetId;

            public event PropertyChangedEventHandler PropertyChanged;

            public PatientDto ClientContext
            {
                get => clientContext;
                set
                {
                    clientContext = value;
                    OnPropertyChanged(nameof(ClientContext));
                    SetInitialSelectedPet();
                }
            }

            public string SelectedPetId
            {
                get => selectedPetId;
                set
                {
                    selectedPetId = value;
                    OnPropertyChanged(nameof(SelectedPetId));
                }
            }

            /// <summary>
            /// Selects the first pet's Id. When the client is null or has no pets, SelectedPetId
            /// keeps its previous value.
            /// </summary>
            private void SetInitialSelectedPet()
            {
                var pet = clientContext?.Pets.FirstOrDefault();
                if (pet != null)
                {
                    this.SelectedPetId = pet.Id;
                }
            }

            protected void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
