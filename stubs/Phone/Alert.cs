// Stands in for the alert dialog a phone shows for Page.DisplayAlert: it holds what was shown and
// takes the button the user presses.
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public sealed class Alert
    {
        readonly AlertArguments arguments;
        readonly MainThread main;
        int answered;

        internal Alert(Page page, AlertArguments arguments, MainThread main)
        {
            Page = page;
            this.arguments = arguments;
            this.main = main;
        }

        /// <summary>
        /// The page that showed the alert.
        /// </summary>
        public Page Page { get; }

        public string Title => arguments.Title;

        public string Message => arguments.Message;

        /// <summary>
        /// The accept button's text; null for an alert with one button (Cancel).
        /// </summary>
        public string Accept => arguments.Accept;

        public string Cancel => arguments.Cancel;

        /// <summary>
        /// The answer given, null while the alert is open.
        /// </summary>
        public bool? Result { get; private set; }

        /// <summary>
        /// Presses Accept (true) or Cancel (false); an alert with one button answers false. The
        /// press reaches the app on the main thread, as a tap would.
        /// </summary>
        public void Answer(bool accept)
        {
            if (Interlocked.Exchange(ref answered, 1) != 0)
                throw new InvalidOperationException("The alert has been answered already.");
            bool result = accept && Accept != null;
            Result = result;
            main.Post(() => arguments.SetResult(result));
        }

        public override string ToString() => $"{Title}: {Message}";
    }
}
