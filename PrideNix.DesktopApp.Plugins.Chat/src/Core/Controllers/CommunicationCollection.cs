/*
 * Adds to an observable collection of communications a bulk add that fills the inner list directly
 * and then raises one reset notification for the whole batch.
 */
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PrideNix.DesktopApp.Core.Controllers
{
    public class CommunicationCollection : ObservableCollection<Communication>
    {
        public void AddRange(IEnumerable<Communication> range)
        {
            foreach (var item in range) {
                // Adding through Items raises no per-item events, so the single reset below is all
                // that listeners see.
                this.Items.Add(item);
            }

            // raise the CollectionChanged event, so the ItemsControl picks up changes
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
