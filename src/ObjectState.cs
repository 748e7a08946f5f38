namespace CMSMobile
{
    /// <summary>
    /// Synchronization state of an editable item.
    /// </summary>
    public enum ObjectState
    {
        Unchanged,
        Added,
        Modified,
        Deleted,
        /// <summary>
        /// The view models' name for an item that is not yet on the server; the same as Added.
        /// </summary>
        New = Added
    }
}
