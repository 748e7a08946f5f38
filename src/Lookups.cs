namespace CMSMobile
{
    /// <summary>
    /// A named entry of one of the project's fixed lists.
    /// </summary>
    public abstract class NamedItem : DatabaseItem
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DeficiencyStatus : NamedItem
    {
    }

    public class DeficiencyType : NamedItem
    {
    }

    public class QCPhase : NamedItem
    {
    }

    public class QCTrade : NamedItem
    {
    }

    public class DrawingKind : NamedItem
    {
    }
}
