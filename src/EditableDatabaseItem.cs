using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// An item that is edited on the phone and synchronized with the server.
    /// </summary>
    public interface IEditableDatabaseItem
    {
        ObjectState ObjectState { get; set; }

        int GetID();
    }

    /// <summary>
    /// An item that links photos by their IDs.
    /// </summary>
    public interface IHasPhotosItem
    {
        ObservableCollection<int> Photos { get; }
    }

    /// <summary>
    /// An item that is edited by name on the project options page.
    /// </summary>
    public interface IOption
    {
        string Name { get; set; }
    }

    /// <summary>
    /// Base of the editable items: keeps the synchronization state and raises PropertyChanged, so
    /// the view models can mark an edited item Modified.
    /// </summary>
    public abstract class EditableDatabaseItem : DatabaseItem, IEditableDatabaseItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectState ObjectState { get; set; }

        /// <summary>
        /// Holds the local ID while an upload replaces it with the server's.
        /// </summary>
        [Ignore, JsonIgnore]
        public object Tag { get; set; }

        public int GetID()
        {
            return ID;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Sets a navigation property together with its foreign key, so that what is stored and
        /// uploaded is the ID of the item referred to.
        /// </summary>
        protected void SetReference<T>(ref T field, T value, Action<int?> setID, string propertyName) where T : DatabaseItem
        {
            field = value;
            setID(value?.ID);
            OnPropertyChanged(propertyName);
        }
    }
}
