// Stand-in for the Silverlight runtime (System.Windows, its Threading, Data and Controls), which does not run here.
// Called members only, plus the host's part: starting the application, pumping the UI queue and clicking a button.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public static class MessageBox
    {
        /// <summary>Shown by the browser, as an alert of the page</summary>
        public static void Show(string messageText)
        {
            HtmlPage.Window.Invoke("alert", messageText);
        }
    }

    public class DependencyObject
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public object DataContext { get; set; }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class StartupEventArgs : EventArgs
    {
    }

    public class SilverlightHost
    {
        private readonly Dictionary<string, string> _initParams = new Dictionary<string, string>();

        public IDictionary<string, string> InitParams
        {
            get { return _initParams; }
        }
    }

    public class Application
    {
        private readonly SilverlightHost _host = new SilverlightHost();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host
        {
            get { return _host; }
        }

        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;

        /// <summary>The host's part: raises Startup once the plug-in is loaded</summary>
        public void Run()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>A page's UI thread: a queue that the host pumps</summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        /// <summary>The dispatcher of the page loaded last</summary>
        public static Dispatcher Current { get; set; }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        /// <summary>The host's part: runs the queued work on this thread until done, or false once the time is out</summary>
        public bool Pump(Func<bool> done, TimeSpan timeout)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            try
            {
                DateTime end = DateTime.UtcNow + timeout;
                Action action;
                while (!done() && DateTime.UtcNow < end)
                {
                    if (_queue.TryTake(out action, end - DateTime.UtcNow))
                        action();
                }
                return done();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(() => d(state));
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Dispatcher.Current;
        private Timer _timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        /// <summary>Each tick, on real time, is queued on the dispatcher of the page the timer was made on</summary>
        public void Start()
        {
            _timer = new Timer(state => _dispatcher.BeginInvoke(() => Tick(this, EventArgs.Empty)), null, Interval, Interval);
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Controls
{
    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class StackPanel : FrameworkElement
    {
        private readonly List<UIElement> _children = new List<UIElement>();

        public List<UIElement> Children
        {
            get { return _children; }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : FrameworkElement
    {
        public object Content { get; set; }

        public ICommand Command { get; set; }

        /// <summary>The host's part: a click runs the button's command</summary>
        public void Click()
        {
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
