/*
 * Two-step picker: choose a company from the global data, then an employee of that company.
 * Companies and Employees are built lazily on first read. Changing the company drops the cached
 * employee list and notifies Employees, so the view rereads it for the new company. OK needs an
 * employee, raises EmployeeSelected and pops the page; Cancel clears both selections first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
    public class SelectEmployeeViewModel : ViewModelBase
    {
        private readonly Data data;
        private List<Company> companies;
        private List<Employee> employees;
        private Company selectedCompany;
        private Employee selectedEmployee;

        public event EventHandler EmployeeSelected;

        public SelectEmployeeViewModel()
        {
            data = Globals.Instance.Data;

            OKCommand = new Command(
                execute: _ => OKCommandExecute(),
                canExecute: _ => OKCommandCanExecute);
            CancelCommand = new Command(
                execute: _ => CancelCommandExecute());
        }

        // Properties

        public List<Company> Companies
        {
            get
            {
                // Sorted once from data.Companies and cached for the life of the view model.
                if (companies == null)
                    companies = data.Companies.OrderBy(x => x.Name).ToList();

                return companies;
            }
        }

        public Company SelectedCompany
        {
            get { return selectedCompany; }
            set
            {
                if (selectedCompany != value)
                {
                    selectedCompany = value;
                    OnPropertyChanged("SelectedCompany");

                    // The employee list is rebuilt on the next read; SelectedEmployee itself is
                    // not reset here.
                    employees = null;
                    OnPropertyChanged("Employees");
                }
            }
        }

        public List<Employee> Employees
        {
            get
            {
                // Stays null while no company is selected; otherwise filters by CompanyID and
                // sorts by name in descending order.
                if (employees == null && selectedCompany != null)
                    employees = data.Employees.Where(x => x.CompanyID == SelectedCompany.ID).OrderByDescending(x => x.Name).ToList();

                return employees;
            }
        }

        public Employee SelectedEmployee
        {
            get { return selectedEmployee; }
            set
            {
                if (selectedEmployee != value)
                {
                    selectedEmployee = value;
                    OnPropertyChanged("SelectedEmployee");
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            EmployeeSelected?.Invoke(this, EventArgs.Empty);
            Navigation.Pop();
        }

        private bool OKCommandCanExecute => SelectedEmployee != null;

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            // Clearing SelectedEmployee also disables OK.
            SelectedCompany = null;
            SelectedEmployee = null;

            Navigation.Pop();
        }
    }
}
