/*
 * Carries data for the app's events and alerts. A DisplayAlertArgs goes from a view model to its
 * page, which shows it and hands the chosen button back through Answer. The other three classes
 * wrap one item, a progress with its text, or a message.
 */
using System;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// An alert for the page: with Accept it is a question whose answer goes to Answer.
    /// </summary>
    public class DisplayAlertArgs
    {
        /// <summary>
        /// Pass a null accept for a plain notice with only the Cancel button; answer may stay null
        /// when nothing waits for the reply.
        /// </summary>
        public DisplayAlertArgs(string title, string message, string accept, string cancel, Action<bool> answer = null)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        /// <summary>
        /// Gets true when Accept was chosen, otherwise false; a notice without Accept always gives
        /// false.
        /// </summary>
        public Action<bool> Answer { get; }
    }

    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }

        /// <summary>
        /// Percent done, 0 to 100
        /// </summary>
        public double Progress { get; }
        public string Message { get; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
