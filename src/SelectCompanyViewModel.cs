/*
 * Lets the user choose one company from a list passed in, shown sorted by name. OK is enabled only
 * once a company is selected; it raises CompanySelected and closes the modal page. Cancel clears
 * the selection before closing, so SelectedCompany is null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
    public class SelectCompanyViewModel : ViewModelBase
    {
        private Company selectedCompany;

        public event EventHandler CompanySelected;

        public SelectCompanyViewModel(List<Company> companies)
        {
            // A new list is built from the sorted sequence, so the caller's list is left in its
            // own order.
            Companies = new List<Company>();
            foreach (var c in companies.OrderBy(x => x.Name))
            {
                Companies.Add(c);
            }

            OKCommand = new Command(
                execute: _ => OKCommandExecute(),
                canExecute: _ => OKCommandCanExecute);
            CancelCommand = new Command(
                execute: _ => CancelCommandExecute());
        }

        // Properties

        public List<Company> Companies { get; private set; }

        public Company SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                if (selectedCompany != value)
                {
                    selectedCompany = value;
                    OnPropertyChanged("SelectedCompany");
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            CompanySelected?.Invoke(this, EventArgs.Empty);
            Navigation.PopModal();
        }

        private bool OKCommandCanExecute => SelectedCompany != null;

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            // Clearing first also disables OK and leaves no stale choice for code that reads
            // SelectedCompany after the page closes.
            SelectedCompany = null;
            Navigation.PopModal();
        }
    }
}
