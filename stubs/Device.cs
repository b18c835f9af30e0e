// Stand-in for the phone itself (namespace PhoneHost): the host that starts the app, the user's
// fingers, the camera's photo, the answers to message boxes and the screen, for the example and the
// tests. One thread: after each action the dispatcher's queue is run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using MultiTouch.Behaviors.WP7;

namespace PhoneHost
{
    public static class Device
    {
        /// <summary>The folder that serves as the phone's picture library.</summary>
        public static string PicturesFolder { get; set; }

        /// <summary>The file the camera "takes"; null cancels the camera, a missing file makes it fail.</summary>
        public static string CameraPhoto { get; set; }

        /// <summary>Answers for the next OK/Cancel message boxes; OK when empty.</summary>
        public static Queue<MessageBoxResult> Answers { get; } = new Queue<MessageBoxResult>();

        /// <summary>Every message box text and task shown.</summary>
        public static List<string> Log { get; } = new List<string>();

        public static PhoneApplicationPage Page { get { return (PhoneApplicationPage)PhoneApplicationFrame.Current.Content; } }

        /// <summary>Launches the app's services and navigates its frame to the start page.</summary>
        public static void Start(Application app, string page)
        {
            Dispatcher.Main = new Dispatcher();
            Log.Clear();
            foreach (var service in app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>()) service.Launch();
            PhoneApplicationFrame.Current.Navigate(new Uri(page, UriKind.Relative));
            Run();
        }

        /// <summary>Taps a named Button, CheckBox or Panel, else the app-bar button with that text.</summary>
        public static void Tap(string name)
        {
            object element = Page.FindName(name);
            if (element is Button button && button.IsEnabled)
            {
                button.Press(true);
                Run();
                button.Press(false);
            }
            else if (element is CheckBox box) box.IsChecked = box.IsChecked != true;
            else if (element is Panel panel)
            {
                panel.RaiseMouseButton(true);
                panel.RaiseMouseButton(false);
            }
            else if (element == null)
            {
                var bar = Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == name);
                if (bar == null) throw new ArgumentException("Nothing to tap named " + name);
                if (bar.IsEnabled) bar.OnClick();
            }
            Run();
        }

        /// <summary>Taps the CheckBox of a list's item.</summary>
        public static void Tap(string listName, int index)
        {
            var box = All(((ListBox)Page.FindName(listName)).Items[index]).OfType<CheckBox>().First();
            box.IsChecked = box.IsChecked != true;
            Run();
        }

        public static void Type(string name, string text)
        {
            ((TextBox)Page.FindName(name)).Text = text;
            Run();
        }

        public static void Slide(string name, double value)
        {
            var slider = (Slider)Page.FindName(name);
            slider.RaiseSlide(true);
            slider.Value = value;
            slider.RaiseSlide(false);
            Run();
        }

        /// <summary>A gesture on the element: move by (dx, dy), scale by a factor, rotate by degrees.</summary>
        public static void Touch(FrameworkElement element, double dx, double dy, double scale, double degrees)
        {
            foreach (var behavior in Interaction.GetBehaviors(element).OfType<MultiTouchBehavior>()) behavior.Gesture(dx, dy, scale, degrees);
            Run();
        }

        public static void Rotate(PageOrientation orientation)
        {
            PhoneApplicationFrame.Current.Orientation = orientation;
            Page.Rotate(orientation);
            Run();
        }

        /// <summary>Lets time pass in real time, running timers and queued work.</summary>
        public static void Wait(TimeSpan time)
        {
            Dispatcher.Main.Wait(time);
        }

        /// <summary>The current page's visible elements with their texts and values, and the app bar.</summary>
        public static string Screen()
        {
            var text = new StringBuilder(Page.GetType().Name + " (" + Page.Orientation + ")\n");
            Write(text, Page, 1, 1);
            if (Page.ApplicationBar != null)
                text.AppendLine("app bar: " + string.Join(" | ", Page.ApplicationBar.Buttons.OfType<ApplicationBarIconButton>().Select(b => b.Text + (b.IsEnabled ? "" : " (disabled)"))));
            return text.ToString();
        }

        static void Write(StringBuilder text, UIElement e, int depth, double opacity)
        {
            if (e.Visibility == Visibility.Collapsed) return;
            opacity *= e.Opacity;
            string value = e is TextBlock t ? t.Text
                : e is TextBox box ? "[" + box.Text + "]"
                : e is CheckBox check ? (check.IsChecked == true ? "[x]" : "[ ]")
                : e is Button button ? "(" + button.Content + ")" + (button.IsEnabled ? "" : " disabled")
                : e is Slider slider ? slider.Value.ToString()
                : e is Image image ? (image.Source is BitmapSource b ? "image " + b.PixelWidth + "x" + b.PixelHeight : "no image")
                : null;
            if (value != null)
            {
                string name = ((FrameworkElement)e).Name;
                text.AppendLine(new string(' ', 2 * depth) + e.GetType().Name + (name == null ? "" : " " + name) + ": " + value + (opacity < 1 ? " (opacity " + opacity + ")" : ""));
            }
            foreach (var kid in e.Kids) Write(text, kid, value != null ? depth + 1 : depth, opacity);
        }

        static IEnumerable<UIElement> All(UIElement e)
        {
            return new[] { e }.Concat(e.Kids.SelectMany(All));
        }

        static void Run()
        {
            Dispatcher.Main.Run();
        }

        internal static MessageBoxResult Answer(string text, MessageBoxButton button)
        {
            Shown(text);
            return button == MessageBoxButton.OKCancel && Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
        }

        internal static void Shown(string text)
        {
            Log.Add(text);
            Console.WriteLine(text);
        }
    }
}
