/*
 * Edits one DeficiencyCauser. It offers a status picker preset to the causer's current status,
 * writes each picked status back to the causer, and lets the deadline be cleared. A handler on the
 * causer's PropertyChanged refreshes the clear-deadline command. The same handler marks the causer
 * Modified unless it is New or Deleted.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using CMSMobile.Helpers.Controls;

namespace CMSMobile
 {
  public class DeficiencyCauserViewModel : ViewModel
   {
    #region Construction

    private readonly Data data;

    public DeficiencyCauserViewModel(DeficiencyCauser causer)
     { data = Globals.Instance.Data;

       Causer = causer;

       #region DeficiencyStatusList

       // There is no empty entry, so the status cannot be unset here. If the causer's status is
       // not in the list, the selection stays null.
       DeficiencyStatuses = new List<PickerItemBase>();

       foreach(DeficiencyStatus status in data.DeficiencyStatuses)
        { DeficiencyStatuses.Add(new PickerItem<DeficiencyStatus>(status));

          if(causer.Status == status)
           { _selectedDeficiencyStatus = DeficiencyStatuses.Last();
           }
        }

       #endregion

       #region Causer.Events attaching

       // Removing before adding keeps this view model's handler attached only once.
       causer.PropertyChanged -= Causer_PropertyChanged;
       causer.PropertyChanged += Causer_PropertyChanged;

       #endregion

       #region Commands initialization

       ClearDeadlineCommand
        = new Command(param => ClearDeadlineCommandExecute(),
                      param => ClearDeadlineCommandCanExecute);

       #endregion
      }

    #endregion

    #region Properties

    public DeficiencyCauser Causer {get;}

    public string CompanyName => Causer.Company?.Name;

    public List<PickerItemBase> DeficiencyStatuses {get;}

    private PickerItemBase _selectedDeficiencyStatus;
    public PickerItemBase SelectedDeficiencyStatus
     { get => _selectedDeficiencyStatus;
       set
        { if(_selectedDeficiencyStatus != value)
           { _selectedDeficiencyStatus = value;
             OnPropertyChanged("SelectedDeficiencyStatus");

             // A null selection leaves Causer.Status unchanged.
             if(_selectedDeficiencyStatus != null)
              { Causer.Status = (_selectedDeficiencyStatus as PickerItem<DeficiencyStatus>).Item;
              }
           }
        }
     }

    #endregion

    #region Commands

    public Command ClearDeadlineCommand {get;}
    private void ClearDeadlineCommandExecute()
     { Causer.Deadline = null;
     }

    /// <summary>
    /// Enabled only while a deadline is set; the PropertyChanged handler re-queries it when
    /// Deadline changes.
    /// </summary>
    private bool ClearDeadlineCommandCanExecute => Causer.Deadline.HasValue;

    #endregion

    #region Events

    private void Causer_PropertyChanged(object sender, PropertyChangedEventArgs e)
     { if(e.PropertyName == nameof(DeficiencyCauser.Deadline))
        { ClearDeadlineCommand.ChangeCanExecute();
        }

       // Any property change moves an existing item to Modified, while New and Deleted items keep
       // their state so they are still inserted or removed as such.
       if(sender is IEditableDatabaseItem causer && causer.ObjectState != ObjectState.New && causer.ObjectState != ObjectState.Deleted)
        { causer.ObjectState = ObjectState.Modified;
        }
     }

    #endregion
   }
 }
