// Stand-in for the MultiTouch.Behaviors.WP7 library, written from the app's calls: a behaviour that
// lets a gesture move, scale and rotate its element through the element's CompositeTransform.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace MultiTouch.Behaviors.WP7
{
    public class MultiTouchBehavior : Behavior<FrameworkElement>
    {
        public MultiTouchBehavior()
        {
            Processor = new MultiTouchProcessor(this);
        }

        public bool IsTranslateXEnabled { get; set; }
        public bool IsTranslateYEnabled { get; set; }
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public bool Enabled { get; set; } = true;
        public bool EnabledOld { get; set; }
        public CompositeTransform Transform { get; private set; }
        public MultiTouchProcessor Processor { get; private set; }
        public event EventHandler Delta;

        /// <summary>
        /// No touch input is subscribed here, so the element moves only when the host calls
        /// Gesture; a real multi-touch behaviour reads the phone's touch events itself.
        /// </summary>
        protected override void OnAttached()
        {
            Transform = AssociatedObject.RenderTransform as CompositeTransform ?? new CompositeTransform();
            AssociatedObject.RenderTransform = Transform;
        }

        /// <summary>A gesture: touching makes this the last used behaviour; when enabled it moves, scales and rotates.</summary>
        internal void Gesture(double dx, double dy, double scale, double degrees)
        {
            MultiTouchParentHandler.Used(this);
            if (!Enabled) return;
            if (IsTranslateXEnabled) Transform.TranslateX += dx;
            if (IsTranslateYEnabled) Transform.TranslateY += dy;
            Transform.ScaleX = Transform.ScaleY = Math.Min(MaximumScale, Math.Max(MinimumScale, Transform.ScaleX * scale));
            Transform.Rotation += degrees;
            Processor.Changed();
        }

        internal void RaiseDelta()
        {
            if (Delta != null) Delta(this, EventArgs.Empty);
        }
    }

    /// <summary>The behaviour's state, kept in its transform; every change raises both Delta events.</summary>
    public class MultiTouchProcessor
    {
        readonly MultiTouchBehavior behavior;

        internal MultiTouchProcessor(MultiTouchBehavior behavior)
        {
            this.behavior = behavior;
        }

        public event EventHandler Delta;
        public double Scale { get { return behavior.Transform.ScaleX; } }
        public double RotationDegrees { get { return behavior.Transform.Rotation; } }
        public Point Translation { get { return new Point(behavior.Transform.TranslateX, behavior.Transform.TranslateY); } }

        public void resetTranslate(Point translation)
        {
            behavior.Transform.TranslateX = translation.X;
            behavior.Transform.TranslateY = translation.Y;
            Changed();
        }

        public void setTranslate(CompositeTransform transform)
        {
            var t = behavior.Transform;
            t.TranslateX = transform.TranslateX;
            t.TranslateY = transform.TranslateY;
            t.ScaleX = transform.ScaleX;
            t.ScaleY = transform.ScaleY;
            t.Rotation = transform.Rotation;
            Changed();
        }

        internal void Changed()
        {
            if (Delta != null) Delta(this, EventArgs.Empty);
            behavior.RaiseDelta();
        }
    }

    public static class MultiTouchParentHandler
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        public static event ChangedEventHandler LastUsedChanged;

        internal static void Used(MultiTouchBehavior behavior)
        {
            if (LastUsedChanged != null) LastUsedChanged(behavior, EventArgs.Empty);
        }
    }

    public static class MultiTouchParent
    {
        /// <summary>The element's corners, top-left first and clockwise, through its transform plus Canvas.Left/Top.</summary>
        public static Point[] getPoints(MultiTouchBehavior behavior)
        {
            var e = (FrameworkElement)behavior.Owner;
            double left = (double)e.GetValue(Canvas.LeftProperty), top = (double)e.GetValue(Canvas.TopProperty);
            var corners = new[] { new Point(0, 0), new Point(e.ActualWidth, 0), new Point(e.ActualWidth, e.ActualHeight), new Point(0, e.ActualHeight) };
            return corners.Select(behavior.Transform.Map).Select(p => new Point(p.X + left, p.Y + top)).ToArray();
        }
    }
}
