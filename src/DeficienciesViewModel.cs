/*
 * Shows the project's deficiencies as a list that can be filtered by free text, status and WBS
 * item. The full set of non-deleted deficiencies is kept in _allDeficiencies, and the bound
 * Deficiencies collection holds only the entries that pass FilterDelegate. Each change to
 * SearchText, SelectedDeficiencyStatus or SelectedWBSItem calls Search, which rebuilds the visible
 * list and drops a selection that no longer shows. The add, edit and remove commands open item
 * pages or delete through Data, and they keep both lists in step. Each change of selection
 * re-evaluates whether Edit and Remove are enabled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;

using CMSMobile.Helpers.Controls;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
 {
  public class DeficienciesViewModel : ViewModelBase
   {
    #region Construction

    private readonly Data _data;

    /// <summary>
    /// Master list that every search filters. Deficiencies is only its filtered view, so adds and
    /// removes must update both lists.
    /// </summary>
    private readonly List<Deficiency> _allDeficiencies;

    public DeficienciesViewModel() : base()
     { _data = Globals.Instance.Data;

       // A null store gives an empty list, and deleted entries are left out; the newest StatusDate
       // comes first, the same order Search uses.
       _allDeficiencies = _data.Deficiencies == null ? new List<Deficiency>() : _data.Deficiencies.Where(x => x.ObjectState != ObjectState.Deleted).OrderByDescending(x => x.StatusDate).ToList();
       // No filter is set yet, so the visible list starts equal to the master list.
       Deficiencies.AddRange(_allDeficiencies);

       #region FilterDeficiencyStatus

       // The leading EmptyPickerItem gives a "no status filter" choice, and FilterDelegate treats
       // it like null.
       FilterDeficiencyStatuses = new List<PickerItemBase>{new EmptyPickerItem()};

       foreach(DeficiencyStatus status in _data.DeficiencyStatuses)
        { FilterDeficiencyStatuses.Add(new PickerItem<DeficiencyStatus>(status));
        }

       #endregion

       #region FilterWBSItem

       // Same "no filter" entry for WBS items; deleted WBS items are not offered.
       FilterWBSItems = new List<PickerItemBase>{new EmptyPickerItem()};

       foreach(WBSItem item in _data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted))
        { FilterWBSItems.Add(new PickerItem<WBSItem>(item));
        }

       #endregion

       #region Commands initialization

       OKCommand               = new Command(param => OKCommandExecute());
       AddDeficiencyCommand    = new Command(param => AddDeficiencyCommandExecute());
       // Edit and Remove are enabled only while a deficiency is selected; the SelectedDeficiency
       // setter calls ChangeCanExecute so the buttons re-query this.
       EditDeficiencyCommand   = new Command(param => EditDeficiencyCommandExecute(),   param => EditDeficiencyCommandCanExecute);
       RemoveDeficiencyCommand = new Command(param => RemoveDeficiencyCommandExecute(), param => RemoveDeficiencyCommandCanExecute);

       #endregion
      }

    #endregion

    #region Properties

    public ObservableCollection<Deficiency> Deficiencies {get;} = new ObservableCollection<Deficiency>();

    public Project Project => _data.Project;

    private Deficiency _selectedDeficiency;

    public Deficiency SelectedDeficiency
     { get => _selectedDeficiency;

       set
        { if(_selectedDeficiency != value)
           { _selectedDeficiency = value;
             OnPropertyChanged("SelectedDeficiency");

             // Without these calls the buttons would keep the enabled state they had for the
             // previous selection.
             EditDeficiencyCommand.ChangeCanExecute();
             RemoveDeficiencyCommand.ChangeCanExecute();

             this.ScrollToItem(_selectedDeficiency);
           }
        }
     }

    public List<PickerItemBase> FilterDeficiencyStatuses {get;}

    private PickerItemBase _selectedDeficiencyStatus;
    public PickerItemBase SelectedDeficiencyStatus
     { get => _selectedDeficiencyStatus;

       set { if(_selectedDeficiencyStatus != value)
              { _selectedDeficiencyStatus = value;
                OnPropertyChanged("SelectedDeficiencyStatus");

                Search();
              }
           }
     }

    public List<PickerItemBase> FilterWBSItems {get;}

    private PickerItemBase _selectedWBSItem;
    public PickerItemBase SelectedWBSItem
     { get => _selectedWBSItem;

       set { if(_selectedWBSItem != value)
              { _selectedWBSItem = value;
                OnPropertyChanged("SelectedWBSItem");

                Search();
              }
           }
     }


    private string _searchText;
    public  string  SearchText
     { get => _searchText;

       set { if(_searchText != value)
              { _searchText = value;
                OnPropertyChanged("SearchText");

                Search();
              }
           }
     }

    #endregion

    #region Commands

    public Command OKCommand {get;}
    private void OKCommandExecute()
     { Navigation.Pop();
     }

    public Command AddDeficiencyCommand {get;}
    private void AddDeficiencyCommandExecute()
     { Deficiency  newDeficiency = _data.AddDeficiency(SelectedDeficiency);
       Page        itemView      = ViewFactory.CreatePage(new DeficiencyViewModel(newDeficiency));

       Navigation.Push(itemView);

       // The new item always joins the master list, so a later search can find it even when the
       // current filters hide it.
       _allDeficiencies.Add(newDeficiency);

       // It is shown and selected only if it passes the current filters, and it is appended at the
       // end rather than placed by StatusDate.
       if(FilterDelegate(newDeficiency))
        { Deficiencies.Add(newDeficiency);
          SelectedDeficiency = newDeficiency;
        }
     }

    public Command EditDeficiencyCommand {get;}
    private void EditDeficiencyCommandExecute()
     { Page    itemView = ViewFactory.CreatePage(new DeficiencyViewModel(_selectedDeficiency));
       Navigation.Push(itemView);
     }
    private bool EditDeficiencyCommandCanExecute => _selectedDeficiency != null;

    public Command RemoveDeficiencyCommand {get;}
    private void RemoveDeficiencyCommandExecute()
     { this.DisplayQuestion
        ( Localize.GetString("RemoveDeficiencyQuestion"),
          r => { if(r)
                  { _data.DeleteDeficiency(_selectedDeficiency.ID);

                    Deficiencies.Remove(_selectedDeficiency);
                    _allDeficiencies.Remove(_selectedDeficiency);

                    OnPropertyChanged("Deficiencies");
                    // Clearing the selection also disables Edit and Remove through the setter.
                    SelectedDeficiency = null;
                  }
               }
        );
     }
    private bool RemoveDeficiencyCommandCanExecute => _selectedDeficiency != null;

    #endregion

    #region Methods

    private void Search()
     {
      // The visible list is rebuilt from the master list each time, never narrowed in place.
      Deficiencies.Clear();
      Deficiencies.AddRange(_allDeficiencies.Where(FilterDelegate).OrderByDescending(x => x.StatusDate));

      // For example, if the selected deficiency has status A and the filter switches to status B,
      // it disappears from the list and the selection is cleared.
      if(!Deficiencies.Contains(SelectedDeficiency))
       { SelectedDeficiency = null;
       }
     }

    /// <summary>
    /// Every active filter must match; an unset filter (null or EmptyPickerItem) passes all items.
    /// The text test is a case-insensitive substring match on Description, so "Crack" matches "wall
    /// crack", and an item with a blank description fails whenever search text is entered.
    /// </summary>
    private bool FilterDelegate(Deficiency item)
     { if(!string.IsNullOrWhiteSpace(_searchText))
        { string searchLine = _searchText.ToLower();

          if(string.IsNullOrWhiteSpace(item.Description) || !item.Description.ToLower().Contains(searchLine))
           { return false;
           }
        }

       if(SelectedDeficiencyStatus != null && !(SelectedDeficiencyStatus is EmptyPickerItem) && item.Status != (SelectedDeficiencyStatus as PickerItem<DeficiencyStatus>).Item)
        { return false;
        }

       if(SelectedWBSItem != null && !(SelectedWBSItem is EmptyPickerItem) && item.WBSItem != (SelectedWBSItem as PickerItem<WBSItem>).Item)
        { return false;
        }

       return true;
     }
    #endregion
   }
 }
