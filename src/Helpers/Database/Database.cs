using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace CMSMobile.Helpers.Database
{
    /// <summary>
    /// All helpers lock one static object, so every Database instance in the process shares the
    /// same lock, not just one connection.
    /// </summary>
    public abstract class Database : SQLiteConnection
    {
        /// <summary>
        /// Global lock for all DB access
        /// </summary>
        static readonly object locker = new object();
        /// <summary>
        /// The second argument asks SQLite-net to store DateTime values as ticks.
        /// </summary>
        protected Database(string path) : base(path, true)
        {

        }

        /// <summary>
        /// Select all items of type T
        /// </summary>
        public List<T> GetItems<T>() where T : DatabaseItem, new()
        {
            lock (locker)
            {
                return Table<T>().ToList();
            }
        }

        /// <summary>
        /// Select all items of type T matching from criteria
        /// </summary>
        public List<T> GetItems<T>(System.Linq.Expressions.Expression<System.Func<T, bool>> predicate) where T : new()
        {
            lock (locker)
            {
                // Compiling the expression makes the filter run in memory after the whole table
                // has been read, not as a SQL WHERE clause.
                return Table<T>().Where(predicate.Compile()).ToList();
            }
        }

        /// <summary>
        /// Select a single item with given primary key
        /// </summary>
        public T GetItem<T>(int id) where T : DatabaseItem, new()
        {
            lock (locker)
            {
                // Unlike the overloads that take an expression, this one passes the condition
                // straight to Table, so it is evaluated in the database.
                return Table<T>().FirstOrDefault(x => x.ID == id);
            }
        }

        /// <summary>
        /// Select a single instance of type T given from criteria
        /// </summary>
        public T GetItem<T>(System.Linq.Expressions.Expression<System.Func<T, bool>> predicate) where T : new()
        {
            lock (locker)
            {
                return Table<T>().Where(predicate.Compile()).FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates the item
        /// </summary>
        public void UpdateItem<T>(T item) where T : DatabaseItem
        {
            lock (locker)
            {
                Update(item);
            }
        }

        /// <summary>
        /// Inserts the given item in database
        /// </summary>
        public void InsertItem<T>(T item) where T : DatabaseItem
        {
            lock (locker)
            {
                Insert(item);
            }
        }

        /// <summary>
        /// Delete DatabaseItem instance from database
        /// </summary>
        public int DeleteItem<T>(int id) where T : DatabaseItem, new()
        {
            lock (locker)
            {
                // Delete only needs the primary key, so a new instance with just ID set is enough;
                // the return value is the count of rows removed, 0 when the ID is absent.
                var item = new T();
                item.ID = id;
                return Delete(item);
            }
        }
    }
}
