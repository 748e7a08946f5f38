using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// An item with an integer ID.
    /// </summary>
    public interface IKeyedDatabaseItem
    {
        int ID { get; set; }
    }

    /// <summary>
    /// Base of every stored item: a row keyed by its ID.
    /// </summary>
    public abstract class DatabaseItem : IKeyedDatabaseItem
    {
        [PrimaryKey]
        public int ID { get; set; }
    }
}
