// Stand-in for Livet's ViewModel and DispatcherHelper (Livet is not served here).
using System;
using System.Windows.Threading;
using Livet.Messaging;

namespace Livet
{
    public abstract class ViewModel : NotificationObject, IDisposable
    {
        public InteractionMessenger Messenger { get; } = new InteractionMessenger();

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; set; }
    }
}
