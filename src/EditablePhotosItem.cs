/*
 * Keeps the linked photo IDs in an observable collection and stores them as the comma-joined
 * string PhotoIDs. Any change to the collection raises PropertyChanged for PhotoIDs.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
  /// <summary>
  /// An editable item that links photos by their IDs: daily reports, deficiencies and QC items.
  /// </summary>
  public abstract class EditablePhotosItem : EditableDatabaseItem, IHasPhotosItem
  {
    protected EditablePhotosItem()
    {
      Photos = new ObservableCollection<int>();
      Photos.CollectionChanged += (sender, e) =>
      {
        // Adding or removing a photo thus reports a change of the stored column.
        OnPropertyChanged(nameof(PhotoIDs));
      };
    }

    [Ignore]
    public ObservableCollection<int> Photos { get; }

    #region Photos

    [JsonIgnore]
    public string PhotoIDs
    {
      get => string.Join(",", Photos);
      set
      {
        // Clearing first means null or empty text leaves no photos.
        Photos.Clear();
        if (value != null)
        {
          // For "3,,x,3,7" the empty entry is dropped, "x" fails to parse and the second 3 is
          // skipped, giving 3 and 7.
          var photoIDs = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
          if (photoIDs != null)
          {
            foreach (var photoID in photoIDs)
            {
              if (int.TryParse(photoID, out int i) && !Photos.Contains(i))
              {
                Photos.Add(i);
              }
            }
          }
        }
      }
    }
    #endregion
  }
}
