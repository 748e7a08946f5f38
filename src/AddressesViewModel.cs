/*
 * Backs a contacts screen: the constructor copies the shared data's companies, sorted by name, and
 * choosing a company refills the employee list for it, sorted by last name and then first name.
 * Choosing an employee re-evaluates the call and email commands, each enabled only when that
 * employee has a non-blank phone number or email address. OK leaves the screen by popping
 * navigation.
 */
using System;
using System.Linq;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace CMSMobile
{
    public class AddressesViewModel : ProjectViewModelBase
    {
        private readonly Data data;
        private Company selectedCompany;
        private Employee selectedEmployee;

        public AddressesViewModel()
        {
            // Companies is filled only here, so companies added to the shared data later do not
            // show up until a new view model is made. A null company collection leaves the list
            // empty.
            data = Globals.Instance.Data;
            Companies = new List<Company>();
            Employees = new ObservableCollection<Employee>();

            if (data.Companies != null)
            {
                foreach (Company company in data.Companies.OrderBy(x => x.Name))
                {
                    Companies.Add(company);
                }
            }

            // The two can-execute checks are read again only when ChangeCanExecute is raised,
            // which the SelectedEmployee setter does on every change of employee.
            CallPhoneNumberCommand = new Command(param => CallPhoneNumberCommandExecute(), param => CallPhoneNumberCommandCanExecute);
            WriteEmailCommand = new Command(param => WriteEmailCommandExecute(), param => WriteEmailCommandCanExecute);
            OKCommand = new Command(param => OKCommandExecute());
        }

        public List<Company> Companies { get; }
        public Company SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                if (selectedCompany != value)
                {
                    selectedCompany = value;
                    OnPropertyChanged("SelectedCompany");

                    // The staff list is refilled in place, because the view binds to this one
                    // ObservableCollection instance; the former company's person is no longer chosen.
                    SelectedEmployee = null;
                    Employees.Clear();

                    if (selectedCompany != null)
                    {
                        // Employees who share a last name are ordered by first name, so the list
                        // reads like a phone book.
                        foreach (Employee employee in selectedCompany.Employees.OrderBy(x => x.LastName).ThenBy(x => x.FirstName))
                        {
                            Employees.Add(employee);
                        }
                    }
                }
            }
        }
        public ObservableCollection<Employee> Employees { get; }
        public Employee SelectedEmployee
        {
            get { return selectedEmployee; }
            set
            {
                if (selectedEmployee != value)
                {
                    selectedEmployee = value;
                    OnPropertyChanged("SelectedEmployee");

                    // Without these calls, buttons bound to the two commands would keep the
                    // enabled state they had for the previous employee, or for no employee.
                    CallPhoneNumberCommand.ChangeCanExecute();
                    WriteEmailCommand.ChangeCanExecute();
                }
            }
        }

        public Command OKCommand { get; }
        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        public Command CallPhoneNumberCommand { get; }
        private void CallPhoneNumberCommandExecute()
        {
            // The tel: URI is built from the number as stored. The can-execute check guarantees
            // that an employee with a non-blank number is selected whenever the command runs.
            Launcher.OpenAsync(new Uri("tel:" + SelectedEmployee.PhoneNumber));
        }
        private bool CallPhoneNumberCommandCanExecute
        {
            get
            {
                return SelectedEmployee != null &&
                       !string.IsNullOrWhiteSpace(SelectedEmployee.PhoneNumber);
            }
        }

        public Command WriteEmailCommand { get; }
        private void WriteEmailCommandExecute()
        {
            // Reached only through the command, whose check ensures that a selected employee with
            // a non-blank address exists.
            Globals.Instance.Tools.WriteEmail(SelectedEmployee.Email);
        }
        private bool WriteEmailCommandCanExecute
        {
            get
            {
                return SelectedEmployee != null &&
                       !string.IsNullOrWhiteSpace(SelectedEmployee.Email);
            }
        }
    }
}
