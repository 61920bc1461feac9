/*
 * Keeps an observable, in-memory list of messages, each stamped with the local time it was sent.
 */
using System;
using System.Collections.ObjectModel;

namespace Tallatro.Core.Services
{
    public interface IMessageService
    {
        void SendMessage(string message);

        ObservableCollection<string> Messages { get; }
    }

    public class MessageService : IMessageService
    {
        public ObservableCollection<string> Messages { get; } = new();

        public void SendMessage(string message)
        {
            // Formats the entry as "[14:05:09] text", using the 24-hour local time.
            Messages.Add($"[{DateTime.Now:HH:mm:ss}] {message}");
        }
    }
}
