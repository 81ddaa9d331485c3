// Stand-in for the dispatcher that a MAUI platform provides. MAUI has no platform on Linux and its
// bindings need a dispatcher, so this one runs every action at once on the calling thread.
using Microsoft.Maui.Dispatching;

namespace VelmeRen.Stubs
{
    public class ImmediateDispatcherProvider : IDispatcherProvider
    {
        private readonly IDispatcher _dispatcher = new ImmediateDispatcher();

        public IDispatcher GetForCurrentThread()
        {
            return _dispatcher;
        }

        private class ImmediateDispatcher : IDispatcher
        {
            public bool IsDispatchRequired => false;

            public bool Dispatch(Action action)
            {
                action();
                return true;
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                Task.Delay(delay).ContinueWith(_ => action());
                return true;
            }

            public IDispatcherTimer CreateTimer()
            {
                throw new NotSupportedException();
            }
        }
    }
}
