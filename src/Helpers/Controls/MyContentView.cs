using Xamarin.Forms;

namespace CMSMobile.Helpers.Controls
{
    /// <summary>
    /// A ContentView that carries an object of the caller's, so a cell of a grid can be found by
    /// what it shows (QCPivotTableView finds its cells by QCItem, check or location).
    /// </summary>
    public class MyContentView : ContentView
    {
        /// <summary>
        /// The object the view stands for
        /// </summary>
        public object Tag { get; set; }
    }
}
