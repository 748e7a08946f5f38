namespace CMSMobile
{
    /// <summary>
    /// The project loaded from the web service; its WBS and location names label the pages.
    /// </summary>
    public class Project : DatabaseItem
    {
        public string Name { get; set; }

        public string WBSName { get; set; }

        public string LocationName { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
