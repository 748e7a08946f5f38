/*
 * Edits one Worker through a company picker sorted by name, with no empty entry, and writes each
 * selection to Worker.Company. A PropertyChanged handler marks the worker Modified unless it is
 * New or Deleted. The handler is attached before a missing company is defaulted to the first one,
 * so that default counts as an edit.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using CMSMobile.Helpers.Controls;

namespace CMSMobile
 {
  public class WorkerViewModel : ViewModelBase
   {
    #region Construction

    private readonly Data data;

    public WorkerViewModel(Worker worker)
     {
      data = Globals.Instance.Data;

      Worker = worker;

      #region Companies

      Companies = new List<PickerItemBase>();

      foreach(Company company in data.Companies.OrderBy(x => x.Name))
       { Companies.Add(new PickerItem<Company>(company));

         // Matching compares the Company objects themselves, not their IDs.
         if(Worker.Company == company)
          { _selectedCompany = Companies.Last();
          }
       }

      #endregion

      #region Events attaching

      Worker.PropertyChanged
       += new PropertyChangedEventHandler
           (
             (sender, e) =>
              { if(sender is IEditableDatabaseItem item && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                 { item.ObjectState = ObjectState.Modified;
                 }
              }
           );

       #endregion    

      #region Initial select objects setting

      // A worker whose company is not in the list is given the alphabetically first company.
      if(_selectedCompany == null && Companies.Any())
       { SelectedCompany = Companies.First();
       }

      #endregion

      #region Commands initialization

      OKCommand = new Command(param => OKCommandExecute());

      #endregion
     }

    #endregion

    #region Properties

    public Worker              Worker {get;}
    public List<PickerItemBase> Companies {get;}

    private PickerItemBase _selectedCompany;
    public  PickerItemBase  SelectedCompany
     { get => _selectedCompany;
       set { if(_selectedCompany != value)
              { _selectedCompany = value;

                // The as-cast gives null for a null selection, which clears the worker's company.
                Worker.Company = (_selectedCompany as PickerItem<Company>)?.Item;
              }
           }
     }

    #endregion

    #region Commands

    public Command OKCommand {get;}
    private void OKCommandExecute()
     { Navigation.Pop();
     }

    #endregion
   }
 }
