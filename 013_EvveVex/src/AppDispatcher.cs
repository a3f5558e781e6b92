using System;
using System.Windows.Threading;

namespace EvveVex
{
    public static class AppDispatcher
    {
        static Dispatcher _Dispatcher;

        /// <summary>
        /// The UI dispatcher: the application's, else that of the thread that first asks for it.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get
            {
                if (_Dispatcher == null)
                {
                    try
                    {
                        _Dispatcher = ApplicationDispatcher();
                    }
                    catch (Exception)
                    {
                        // no WPF application (PresentationFramework missing)
                    }
                    if (_Dispatcher == null) _Dispatcher = Dispatcher.CurrentDispatcher;
                }
                return _Dispatcher;
            }
            set { _Dispatcher = value; }
        }

        static Dispatcher ApplicationDispatcher()
        {
            var app = System.Windows.Application.Current;
            return app == null ? null : app.Dispatcher;
        }

        /// <summary>
        /// Runs the action later on the UI thread.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
