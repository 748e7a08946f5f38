using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// A person of a company working on or visiting the site.
    /// </summary>
    public class Employee : DatabaseItem
    {
        private Company company;

        public int? CompanyID { get; set; }

        [Ignore, JsonIgnore]
        public Company Company
        {
            get => company;
            set
            {
                company = value;
                CompanyID = value?.ID;
            }
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// First and last name, as shown in lists and pickers
        /// </summary>
        public string Name => $"{FirstName} {LastName}".Trim();

        public override string ToString()
        {
            return Name;
        }
    }
}
