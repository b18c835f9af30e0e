// Stand-in for the Windows Phone SDK (Microsoft.Phone): the frame and pages with navigation and
// orientation, the application bar, the application service, the camera and marketplace tasks and
// the store's licence (always a trial here), plus System.Windows.Navigation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using PhoneHost;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;
        public NavigationService NavigationService { get; internal set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        /// <summary>The page follows the phone into an orientation it supports.</summary>
        internal void Rotate(PageOrientation orientation)
        {
            if (orientation == Orientation || ((int)SupportedOrientations & (int)orientation & 3) == 0) return;
            Orientation = orientation;
            if (OrientationChanged != null) OrientationChanged(this, new OrientationChangedEventArgs(orientation));
        }

        /// <summary>The page is the screen: 480x800 in portrait, 800x480 in landscape.</summary>
        internal override double Size(bool width)
        {
            bool landscape = (Orientation & PageOrientation.Landscape) != 0;
            return width == landscape ? 800 : 480;
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        internal static PhoneApplicationFrame Current;
        internal PageOrientation Orientation = PageOrientation.Portrait;

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        public object Content { get; private set; }
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Go(source));
            return true;
        }

        /// <summary>Builds the page whose XAML is the file named, then raises the navigation events and Loaded.</summary>
        void Go(Uri source)
        {
            var assembly = Application.Current.GetType().Assembly;
            var xaml = XamlLoader.Read(assembly, source.OriginalString.TrimStart('/'));
            if (xaml == null)
            {
                if (NavigationFailed != null) NavigationFailed(this, new NavigationFailedEventArgs());
                throw new InvalidOperationException("No page " + source);
            }
            var type = assembly.GetType((string)xaml.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Class"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            var args = new NavigationEventArgs();
            if (Content is PhoneApplicationPage old)
            {
                old.NavigatedFrom(args);
                old.Parent = null;
            }
            page.NavigationService = new NavigationService(this);
            page.Parent = this;
            Content = page;
            page.Rotate(Orientation);
            page.NavigatedTo(args);
            if (Navigated != null) Navigated(this, args);
            BindingExpression.Refresh(page);
            page.RaiseLoaded();
        }
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }

    /// <summary>
    /// These arguments carry no Uri or Content, unlike Silverlight's NavigationEventArgs, so
    /// OnNavigatedTo and Navigated handlers cannot read which page was reached.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    /// <summary>Its icon is only named, never loaded.</summary>
    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void OnClick()
        {
            if (Click != null) Click(this, EventArgs.Empty);
        }
    }

    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = new DependencyProperty("IsVisible", typeof(bool), true);
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Only Launching is raised in this stub, through Launch; Activated, Deactivated and
        /// Closing never fire, whereas the phone raises them when the app resumes, goes to the
        /// background or closes.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch()
        {
            if (Launching != null) Launching(this, new LaunchingEventArgs());
        }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    /// <summary>Takes the Device's camera photo; with none set the user cancels; a photo file that isn't there fails (None, no photo).</summary>
    public class CameraCaptureTask
    {
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            Device.Shown("CameraCaptureTask");
            var result = new PhotoResult { TaskResult = Device.CameraPhoto == null ? TaskResult.Cancel : File.Exists(Device.CameraPhoto) ? TaskResult.OK : TaskResult.None };
            if (result.TaskResult == TaskResult.OK) result.ChosenPhoto = new MemoryStream(File.ReadAllBytes(Device.CameraPhoto));
            System.Windows.Threading.Dispatcher.Main.BeginInvoke(() => { if (Completed != null) Completed(this, result); });
        }
    }

    public class MarketplaceDetailTask
    {
        /// <summary>
        /// No store page opens here: the call is only reported to the Device, unlike the phone,
        /// which shows the app's Marketplace details.
        /// </summary>
        public void Show()
        {
            Device.Shown("MarketplaceDetailTask");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store stand-in answers unpaid: the app is always a trial.</summary>
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
