using System.Resources;

namespace CMSMobile.Properties
{
    /// <summary>
    /// Reads the strings resource Properties/Resources.resx, embedded as
    /// CMSMobile.Properties.Resources.resources. Written by hand, since no designer generator
    /// runs in the build; Localize reads every other text through ResourceManager.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The resource manager of the strings resource
        /// </summary>
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("CMSMobile.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// "More than {0} messages." ({0}: the number of messages kept)
        /// </summary>
        internal static string MoreThanXMessages => ResourceManager.GetString(nameof(MoreThanXMessages));

        /// <summary>
        /// "The entry {0} cannot be created." ({0}: the entry)
        /// </summary>
        internal static string EntryCannotBeCreated => ResourceManager.GetString(nameof(EntryCannotBeCreated));

        /// <summary>
        /// "The server returned: {0}" ({0}: the response's status description)
        /// </summary>
        internal static string ServerReturnedStatus => ResourceManager.GetString(nameof(ServerReturnedStatus));

        /// <summary>
        /// "The entry {0} cannot be updated." ({0}: the entry)
        /// </summary>
        internal static string EntryCannotBeUpdated => ResourceManager.GetString(nameof(EntryCannotBeUpdated));

        /// <summary>
        /// "The entry {0} cannot be deleted." ({0}: the entry)
        /// </summary>
        internal static string EntryCannotBeDeleted => ResourceManager.GetString(nameof(EntryCannotBeDeleted));
    }
}
