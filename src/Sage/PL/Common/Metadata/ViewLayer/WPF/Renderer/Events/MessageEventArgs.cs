/*
 * Event data carrying a message text and its MessageType, both fixed at construction.
 */
using System;
using Sage.PL.Common.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message, MessageType type)
        {
            this.Message = message;
            this.Type = type;
        }

        public string Message { get; }

        public MessageType Type { get; }
    }
}
