/*
 * A site machine named by Name, which also serves as its text; an unset Name gives null from
 * ToString.
 */
namespace CMSMobile
{
    /// <summary>
    /// A machine operating on site.
    /// </summary>
    public class Machine : EditableDatabaseItem, IOption
    {
        private string name;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
