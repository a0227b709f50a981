/*
 * Event data for showing validation messages. It holds the messages, a title, a callback that
 * focuses the item at an XPath, and a callback that receives the dialog's result.
 */
using System;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events
{
    /// <summary>
    /// Validation messages to show; the handler sets Cancel synchronously and OnlyClose means the
    /// user cannot continue.
    /// </summary>
    public class ValidationInfoEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are stored as given, without null checks.
        /// </summary>
        public ValidationInfoEventArgs(DataFieldMessagesList messages, Action<XPath> focusItem, Action<MessageResult> closed, bool onlyClose, string title)
        {
            this.Messages = messages;
            this.FocusItem = focusItem;
            this.Closed = closed;
            this.OnlyClose = onlyClose;
            this.Title = title;
        }

        public DataFieldMessagesList Messages { get; }

        public Action<XPath> FocusItem { get; }

        public Action<MessageResult> Closed { get; }

        public bool OnlyClose { get; }

        public string Title { get; }

        /// <summary>
        /// The only settable member, so it is the handler's single way to answer. It is false until
        /// a handler sets it.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
