/*
 * Holds a date for a picker dialog. The constructor seeds it and two-way binding updates it. OK
 * raises DateSelected so the caller can read SelectedDate. Cancel pops the modal page without
 * raising anything.
 */
using System;
using Xamarin.Forms;

namespace CMSMobile
{
    public class DatePickerViewModel : ViewModelBase
    {
        private DateTime selectedDate;

        public event EventHandler DateSelected;

        public DatePickerViewModel(DateTime initialDate)
        {
            selectedDate = initialDate;

            OKCommand = new Command(
                execute: _ => OKCommandExecute());
            CancelCommand = new Command(
                execute: _ => CancelCommandExecute());
        }

        // Properties

        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                // Notifies only on a real change, so setting the same date again raises no
                // PropertyChanged.
                if (selectedDate != value)
                {
                    selectedDate = value;
                    OnPropertyChanged("SelectedDate");
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            // Raising the event is all that OK does here; the listener reads SelectedDate from
            // this view model.
            DateSelected?.Invoke(this, EventArgs.Empty);
        }

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            Navigation.PopModal();
        }
    }
}
