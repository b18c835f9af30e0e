// Stand-in for the Silverlight for Windows Phone runtime (System.Windows): the property system, the
// element base classes with a headless layout (no rendering), the application object, message boxes,
// the dispatcher and the small value types and event arguments the app uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PhoneHost;

namespace System.Windows
{
    public class DependencyProperty
    {
        internal readonly string Name;
        internal readonly Type PropertyType;
        internal readonly object Default;

        internal DependencyProperty(string name, Type propertyType, object defaultValue)
        {
            Name = name;
            PropertyType = propertyType;
            Default = defaultValue;
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher { get { return Dispatcher.Main; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.Default;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // The value is stored with no type check, no change callback and no binding update,
            // unlike Silverlight, which rejects a value of the wrong type and notifies the
            // property's callbacks.
            values[dp] = value;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseLeave;
        public event MouseEventHandler LostMouseCapture;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;

        /// <summary>The visual children, for the tree walks of layout, bindings and the Device.</summary>
        internal virtual IEnumerable<UIElement> Kids { get { return Enumerable.Empty<UIElement>(); } }

        internal void RaiseMouseButton(bool down)
        {
            var handler = down ? MouseLeftButtonDown : MouseLeftButtonUp;
            if (handler != null) handler(this, new MouseButtonEventArgs());
        }

        internal void RaiseSlide(bool started)
        {
            if (started && ManipulationStarted != null) ManipulationStarted(this, new ManipulationStartedEventArgs());
            if (!started && LostMouseCapture != null) LostMouseCapture(this, new MouseEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal Dictionary<string, object> Names;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        /// <summary>
        /// Size never reads either alignment. Both default here to the enums' first members, Right
        /// and Top, whereas Silverlight defaults both to Stretch.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public event RoutedEventHandler Loaded;

        /// <summary>Inherited from the parent unless set here; setting it re-evaluates the bindings below.</summary>
        public object DataContext
        {
            get { return dataContext ?? (Parent is FrameworkElement p ? p.DataContext : null); }
            set
            {
                dataContext = value;
                BindingExpression.Refresh(this);
            }
        }

        public double ActualWidth { get { return Size(true); } }
        public double ActualHeight { get { return Size(false); } }

        /// <summary>Collapsed gives 0, an explicit size wins, else the parent's size less the margin.</summary>
        internal virtual double Size(bool width)
        {
            return SizeOwn(width);
        }

        internal double SizeOwn(bool width)
        {
            if (Visibility == Visibility.Collapsed) return 0;
            double own = width ? Width : Height;
            if (!double.IsNaN(own)) return own;
            var parent = Parent as FrameworkElement;
            if (parent == null) return 0;
            return width ? parent.ActualWidth - Margin.Left - Margin.Right : parent.ActualHeight - Margin.Top - Margin.Bottom;
        }

        /// <summary>Looks the name up in the namescope of the XAML this element came from.</summary>
        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent as FrameworkElement)
            {
                object found;
                if (e.Names != null && e.Names.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        /// <summary>A property changed by the user: TwoWay bindings write it back to their source.</summary>
        internal void Changed(string property)
        {
            foreach (var b in Bindings) b.WriteBack(property);
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
        }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Markup.XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>An exception out of queued work goes to UnhandledException; unhandled there, it is thrown on.</summary>
        internal bool Handles(Exception exception)
        {
            // These arguments carry no ExceptionObject, unlike Silverlight's, so an
            // UnhandledException handler cannot tell which exception was thrown.
            var args = new ApplicationUnhandledExceptionEventArgs();
            if (UnhandledException != null) UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The caption is ignored and the Device gives the answer in place of a user, unlike
            // the phone's MessageBox, which shows the caption and waits for a tap.
            return Device.Answer(messageBoxText, button);
        }
    }

    public static class VisualStateManager
    {
        /// <summary>The stand-in's controls have no templates, so they define no visual states.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return false;
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Right, Stretch }
    public enum VerticalAlignment { Top, Center, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    /// <summary>
    /// Here OK is 0 and Cancel is 1, while Silverlight's MessageBoxResult has None as 0, OK as 1
    /// and Cancel as 2.
    /// </summary>
    public enum MessageBoxResult { OK, Cancel }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        /// <summary>
        /// The old value is dropped: unlike Silverlight's, these arguments have no OldValue.
        /// </summary>
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            NewValue = newValue;
        }

        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    /// <summary>Kept only as a value: there is no frame rate to count without rendering.</summary>
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        /// <summary>The app runs on the (stand-in) phone, never inside a design tool.</summary>
        public static bool IsInDesignTool { get { return false; } }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread's queue; the Device runs it after each action and runs timers in Wait.</summary>
    public class Dispatcher
    {
        internal static Dispatcher Main = new Dispatcher();
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        internal void Run()
        {
            while (queue.Count > 0)
            {
                var work = queue.Dequeue();
                try
                {
                    work();
                }
                catch (Exception e) when (Application.Current != null && Application.Current.Handles(e))
                {
                }
            }
        }

        /// <summary>Runs queued work and due timers, in real time, until the time has passed.</summary>
        internal void Wait(TimeSpan time)
        {
            var end = DateTime.Now + time;
            do
            {
                Run();
                foreach (var timer in Timers.ToList())
                {
                    if (timer.IsEnabled && DateTime.Now >= timer.Due)
                    {
                        timer.Due = DateTime.Now + timer.Interval;
                        queue.Enqueue(timer.RaiseTick);
                        Run();
                    }
                }
                System.Threading.Thread.Sleep(1);
            } while (DateTime.Now < end);
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            Due = DateTime.Now + Interval;
            if (!Dispatcher.Main.Timers.Contains(this)) Dispatcher.Main.Timers.Add(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Main.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
