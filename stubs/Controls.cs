// Stand-in for the Silverlight for Windows Phone controls, shapes, brushes, transforms, storyboards,
// bindings and automation peers that the app's code and views use. Nothing is drawn: elements hold
// their values, and the Device reads and drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Automation.Provider;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            ((FrameworkElement)item).Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            ((FrameworkElement)this[index]).Parent = null;
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> Kids { get { return Children; } }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Left", typeof(double), 0.0);
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Top", typeof(double), 0.0);
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty("Row", typeof(int), 0);
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    /// <summary>A row height as written ("Auto", "*", a number); rows are not laid out here.</summary>
    public struct GridLength
    {
        /// <summary>
        /// The text is ignored, so every row height here is the default GridLength and no row is
        /// sized from it; Silverlight's GridLength keeps a value and a unit type (Auto, Pixel or
        /// Star).
        /// </summary>
        internal GridLength(string text)
        {
        }
    }

    public enum Orientation { Vertical, Horizontal }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;

        public UIElement Child
        {
            get { return child; }
            set { child = Adopt(this, child, value); }
        }

        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        internal override IEnumerable<UIElement> Kids { get { return child == null ? base.Kids : new[] { child }; } }

        internal override double Size(bool width)
        {
            return ContentControl.ContentSize(this, child, width);
        }

        internal static UIElement Adopt(FrameworkElement parent, UIElement old, UIElement child)
        {
            if (old is FrameworkElement o) o.Parent = null;
            if (child is FrameworkElement c) c.Parent = parent;
            return child;
        }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }

        /// <summary>
        /// This always returns true and moves no focus, whereas Silverlight's Control.Focus returns
        /// false when the control cannot take focus, for example when it is disabled or not shown.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;
        DataTemplate contentTemplate;
        UIElement shown;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                Build();
            }
        }

        public DataTemplate ContentTemplate
        {
            get { return contentTemplate; }
            set
            {
                contentTemplate = value;
                Build();
            }
        }

        internal override IEnumerable<UIElement> Kids { get { return shown == null ? base.Kids : new[] { shown }; } }

        /// <summary>Shows an element content as it is, other content through the template with the content as DataContext.</summary>
        void Build()
        {
            var element = content as UIElement;
            if (element == null && content != null && contentTemplate != null) element = (UIElement)contentTemplate.LoadContent();
            shown = Border.Adopt(this, shown, element);
            if (shown is FrameworkElement f && !(content is UIElement)) f.DataContext = content;
        }

        internal override double Size(bool width)
        {
            return ContentSize(this, shown, width);
        }

        /// <summary>Without an explicit size, a content holder takes its content's size.</summary>
        internal static double ContentSize(FrameworkElement holder, UIElement content, bool width)
        {
            var c = content as FrameworkElement;
            if (holder.Visibility == Visibility.Collapsed || c == null || !double.IsNaN(width ? holder.Width : holder.Height)) return holder.SizeOwn(width);
            return width ? c.ActualWidth + c.Margin.Left + c.Margin.Right : c.ActualHeight + c.Margin.Top + c.Margin.Bottom;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = Border.Adopt(this, content, value); }
        }

        internal override IEnumerable<UIElement> Kids { get { return content == null ? base.Kids : new[] { content }; } }
    }

    public enum ClickMode { Release, Press }

    public class Button : ContentControl
    {
        public ClickMode ClickMode { get; set; }
        public bool IsPressed { get; private set; }
        public event RoutedEventHandler Click;

        /// <summary>A finger going down on or up from the button; Click follows ClickMode.</summary>
        internal void Press(bool down)
        {
            IsPressed = down;
            if (down == (ClickMode == ClickMode.Press)) OnClick();
        }

        internal void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                Changed("IsChecked");
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        string text = "";

        /// <summary>As on the phone, TextChanged is raised asynchronously, also for the text set in XAML.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Dispatcher.BeginInvoke(() => { if (TextChanged != null) TextChanged(this, new TextChangedEventArgs()); });
            }
        }

        public object InputScope { get; set; }
        public event TextChangedEventHandler TextChanged;
    }

    public class Slider : Control
    {
        double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; } = 1;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        public double Value
        {
            get { return value; }
            set
            {
                double old = this.value;
                this.value = Math.Min(Maximum, Math.Max(Minimum, value));
                Changed("Value");
                if (old != this.value && ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(old, this.value));
            }
        }
    }

    /// <summary>One ContentControl per item, showing it through the ItemTemplate.</summary>
    public class ListBox : Control
    {
        IEnumerable itemsSource;
        internal List<ContentControl> Items = new List<ContentControl>();

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                // The items are read once, when the source is set, and each one is wrapped in a
                // plain ContentControl. Later changes to an observable source, or to ItemTemplate,
                // do not reach Items, and a null source throws. Silverlight's ListBox uses
                // ListBoxItem containers, follows collection changes and clears its items when the
                // source is null.
                Items = itemsSource.Cast<object>().Select(item => new ContentControl { Parent = this, ContentTemplate = ItemTemplate, Content = item }).ToList();
            }
        }

        internal override IEnumerable<UIElement> Kids { get { return Items; } }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }

        /// <summary>With one side given, the other keeps the source's aspect.</summary>
        internal override double Size(bool width)
        {
            var b = Source as Media.Imaging.BitmapSource;
            double other = width ? Height : Width;
            if (Visibility == Visibility.Collapsed || b == null || b.PixelWidth == 0 || !double.IsNaN(width ? Width : Height) || double.IsNaN(other)) return base.Size(width);
            return width ? other * b.PixelWidth / b.PixelHeight : other * b.PixelHeight / b.PixelWidth;
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject
    {
    }

    /// <summary>
    /// The colour given to the constructor is dropped and there is no Color property, while
    /// Silverlight's SolidColorBrush keeps that colour in Color.
    /// </summary>
    public class SolidColorBrush : Brush
    {
        /// <summary>Only named: nothing is drawn.</summary>
        public SolidColorBrush(Color color)
        {
        }
    }

    /// <summary>
    /// The family name given to the constructor is dropped, while Silverlight's FontFamily keeps it
    /// in Source.
    /// </summary>
    public class FontFamily
    {
        /// <summary>Only named: nothing is drawn.</summary>
        public FontFamily(string familyName)
        {
        }
    }

    public enum Stretch { Uniform }

    public class ImageSource : DependencyObject
    {
    }

    public class Transform : DependencyObject
    {
    }

    /// <summary>Scale, then rotate (degrees, clockwise on screen), then translate, about the element's top-left.</summary>
    public class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double Rotation { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }

        internal Point Map(Point p)
        {
            double a = Rotation * Math.PI / 180, x = p.X * ScaleX, y = p.Y * ScaleY;
            return new Point(x * Math.Cos(a) - y * Math.Sin(a) + TranslateX, x * Math.Sin(a) + y * Math.Cos(a) + TranslateY);
        }

        internal Point Unmap(Point p)
        {
            double a = -Rotation * Math.PI / 180, x = p.X - TranslateX, y = p.Y - TranslateY;
            return new Point((x * Math.Cos(a) - y * Math.Sin(a)) / ScaleX, (x * Math.Sin(a) + y * Math.Cos(a)) / ScaleY);
        }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            // Children here are the stub's Kids. A ContentControl's only child is its content, and
            // a ListBox's children are its item holders. In Silverlight, a control's visual
            // children come from its control template.
            return reference is UIElement e ? e.Kids.Count() : 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).Kids.ElementAt(childIndex);
        }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Animations take no time here: Begin sets each target property to the last key frame's value.
    /// </summary>
    [ContentProperty("Children")]
    public class Storyboard : DependencyObject
    {
        public static readonly DependencyProperty TargetNameProperty = new DependencyProperty("TargetName", typeof(string), null);
        public static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty("TargetProperty", typeof(string), null);
        internal Dictionary<string, object> Names;

        public List<ObjectAnimationUsingKeyFrames> Children { get; } = new List<ObjectAnimationUsingKeyFrames>();

        public void Begin()
        {
            foreach (var animation in Children)
            {
                object target = Names[(string)animation.GetValue(TargetNameProperty)];
                var property = target.GetType().GetProperty((string)animation.GetValue(TargetPropertyProperty));
                object value = animation.KeyFrames.Last().Value;
                property.SetValue(target, value is string s ? XamlLoader.Convert(s, property.PropertyType) : value);
            }
        }

        /// <summary>An animation that takes no time is never running, so there is nothing to hold.</summary>
        public void Pause()
        {
        }
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : DependencyObject
    {
        public List<DiscreteObjectKeyFrame> KeyFrames { get; } = new List<DiscreteObjectKeyFrame>();
    }

    public class DiscreteObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }

    public class Binding
    {
        public string Path { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public BindingMode Mode { get; set; }
    }
}

namespace System.Windows.Automation.Peers
{
    public enum PatternInterface { Invoke }

    public class ButtonAutomationPeer : IInvokeProvider
    {
        readonly Controls.Button owner;

        public ButtonAutomationPeer(Controls.Button owner)
        {
            this.owner = owner;
        }

        public object GetPattern(PatternInterface patternInterface)
        {
            return patternInterface == PatternInterface.Invoke ? this : null;
        }

        void IInvokeProvider.Invoke()
        {
            if (!owner.IsEnabled) throw new InvalidOperationException("The button is not enabled.");
            owner.OnClick();
        }
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IInvokeProvider
    {
        void Invoke();
    }
}
