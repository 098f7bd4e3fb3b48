// Stand-in for Livet's messaging (Livet is not served here). Raise calls the views' handlers
// synchronously, so a modal window opened by a handler has closed when Raise returns.
using System;

namespace Livet.Messaging
{
    public class InteractionMessage
    {
        public InteractionMessage(string messageKey)
        {
            MessageKey = messageKey;
        }

        public string MessageKey { get; }
    }

    public class TransitionMessage : InteractionMessage
    {
        public TransitionMessage(ViewModel transitionViewModel, string messageKey) : base(messageKey)
        {
            TransitionViewModel = transitionViewModel;
        }

        public ViewModel TransitionViewModel { get; }
    }

    public class InteractionMessenger
    {
        public event Action<InteractionMessage> Raised;

        public void Raise(InteractionMessage message)
        {
            Raised?.Invoke(message);
        }
    }
}

namespace Livet.Messaging.Windows
{
    public enum WindowAction
    {
        Close,
    }

    public class WindowActionMessage : InteractionMessage
    {
        public WindowActionMessage(WindowAction action, string messageKey) : base(messageKey)
        {
            Action = action;
        }

        public WindowAction Action { get; }
    }
}
