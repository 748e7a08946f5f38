/*
 * Edits one WorkItem through two pickers: companies sorted by name with no empty entry, and
 * non-deleted WBS items sorted by FullName behind an empty entry. Picker selections are written
 * straight onto the work item. A PropertyChanged handler marks the item Modified unless it is New
 * or Deleted. Because that handler is attached before the default selections are applied,
 * defaulting a value counts as an edit.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using CMSMobile.Helpers.Controls;

namespace CMSMobile
 {
  public class WorkItemViewModel : ProjectViewModelBase
   {
    #region Construction

    private readonly Data data;

    public WorkItemViewModel(WorkItem workItem)
     {
      data = Globals.Instance.Data;

      WorkItem = workItem;

      #region Companies

      Companies = new List<PickerItemBase>();

      foreach(Company company in data.Companies.OrderBy(x => x.Name))
       { Companies.Add(new PickerItem<Company>(company));

         // The company is matched by CompanyID, while the WBS item below is matched by comparing
         // the objects themselves.
         if(WorkItem.CompanyID == company.ID)
          { _selectedCompany = Companies.Last();
          }
       }

      #endregion

      #region WBSItems

      WBSItems = new List<PickerItemBase>{new EmptyPickerItem()};

      foreach(WBSItem item in data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted).OrderBy(x => x.FullName))
       { WBSItems.Add(new PickerItem<WBSItem>(item));

         if(workItem.WBSItem == item)
          { _selectedWBSItem = WBSItems.Last();
          }
       }

      #endregion

      #region Events attaching

      WorkItem.PropertyChanged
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

      // If no company matched, the first company by name is assigned. Since the handler is already
      // attached, a change notification from this assignment marks an existing item Modified.
      if(SelectedCompany == null && Companies.Any())
       { SelectedCompany = Companies.First();
       }

      // WBSItems always holds at least the empty entry. An unmatched work item gets that entry,
      // and the setter then writes null to WBSItem.
      if(_selectedWBSItem == null && WBSItems.Any())
       { SelectedWBSItem = WBSItems.First();
       }

      #endregion

      #region Commands initialization

      OKCommand = new Command(param => OKCommandExecute());

      #endregion
     }

    #endregion

    #region Properties

    public WorkItem WorkItem {get;}

    public List<PickerItemBase> Companies {get;}

    private PickerItemBase _selectedCompany;
    public  PickerItemBase  SelectedCompany
     { get => _selectedCompany;
       set { if(_selectedCompany != value)
              { _selectedCompany = value;

                // The as-cast yields null for an EmptyPickerItem or a null selection, which clears
                // the company.
                WorkItem.Company = (_selectedCompany as PickerItem<Company>)?.Item;
              }
           }
     }

    public List<PickerItemBase> WBSItems {get;}

    private PickerItemBase _selectedWBSItem;
    public  PickerItemBase  SelectedWBSItem
     { get => _selectedWBSItem;
       set { if(_selectedWBSItem != value)
              { _selectedWBSItem = value;

                WorkItem.WBSItem = (_selectedWBSItem as PickerItem<WBSItem>)?.Item;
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
