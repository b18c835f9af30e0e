// Stand-in for System.Windows.Interactivity (the Blend SDK's behaviours): a behaviour attaches to the
// element whose behaviour collection it is added to.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        internal DependencyObject Owner;

        protected virtual void OnAttached()
        {
        }

        internal void Attach(DependencyObject owner)
        {
            Owner = owner;
            OnAttached();
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get { return (T)Owner; } }
    }

    public class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Only insertion is handled, so a removed behaviour stays attached; the Blend SDK detaches
        /// it on removal.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = new DependencyProperty("Behaviors", typeof(BehaviorCollection), null);

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null) obj.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection(obj));
            return behaviors;
        }
    }
}
