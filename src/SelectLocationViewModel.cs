/*
 * Lets the user pick a WBS item and type a location on a modal page. A caller subscribes to
 * OKSelected and reads SelectedWBSItem and Location inside the handler. OK is enabled only once a
 * WBS item is set, with any location, even null or empty. OK raises the event and then closes the
 * page; Cancel clears both values and closes it without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
    public class SelectLocationViewModel : ProjectViewModelBase
    {
        private readonly Data data;

        private List<WBSItem> wbsItems;

        private WBSItem selectedWBSItem;

        private string location;

        /// <summary>
        /// Raised before the page is popped, so handlers still see the chosen values and can show
        /// messages on this page.
        /// </summary>
        public event EventHandler OKSelected;

        public SelectLocationViewModel(WBSItem item, string location)
        {
            data = Globals.Instance.Data;

            // The commands come first: both setters call OKCommand.ChangeCanExecute.
            OKCommand = new Command(param => OKCommandExecute(), param => OKCommandCanExecute);
            CancelCommand = new Command(param => CancelCommandExecute());

            // Values from the constructor pass through the setters. A null item leaves the field
            // unchanged, so OK stays disabled.
            SelectedWBSItem = item;
            Location = location;
        }

        public List<WBSItem> WBSItems
        {
            get
            {
                if (wbsItems == null)
                {
                    // The whole tree, sorted by FullName once, on first read; later changes to the
                    // WBS items are not picked up.
                    wbsItems = data.GetAllWBSItems().OrderBy(x => x.FullName).ToList();
                }

                return wbsItems;
            }
        }

        public WBSItem SelectedWBSItem
        {
            get
            {
                return selectedWBSItem;
            }
            set
            {
                if (selectedWBSItem != value)
                {
                    selectedWBSItem = value;
                    OnPropertyChanged(nameof(SelectedWBSItem));
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                if (location != value)
                {
                    location = value;
                    OnPropertyChanged(nameof(Location));
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        #region OKCommand

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            OKSelected?.Invoke(this, EventArgs.Empty);
            Navigation.PopModal();
        }

        /// <summary>
        /// The location is not checked, so OK accepts a null or empty location.
        /// </summary>
        private bool OKCommandCanExecute => SelectedWBSItem != null;

        #endregion

        #region CancelCommand

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            // Clearing here raises no OKSelected, so callers make no changes on cancel.
            SelectedWBSItem = null;
            Location = null;
            Navigation.PopModal();
        }

        #endregion
    }
}
