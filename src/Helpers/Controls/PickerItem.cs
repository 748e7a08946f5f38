namespace CMSMobile.Helpers.Controls
{
    /// <summary>
    /// An entry of a picker; the picker shows its Name.
    /// </summary>
    public abstract class PickerItemBase
    {
        public abstract string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A picker entry for an item, named by the item's text.
    /// </summary>
    public class PickerItem<T> : PickerItemBase
    {
        public PickerItem(T item)
        {
            Item = item;
        }

        public T Item { get; }

        public override string Name => Item?.ToString();
    }
}
