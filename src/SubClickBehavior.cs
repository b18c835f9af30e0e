/*
 * Makes a whole panel act as the press area of a Button inside it. Pressing the panel finds and
 * caches the Button among the panel's children, shows its Pressed state and arms a flag. Releasing
 * returns the button to Normal and, if the flag is armed, fires the button through its automation
 * invoke pattern. Leaving the panel also returns to Normal and clears the flag. OnAttached hooks
 * the three mouse events, so nothing happens until the behavior is attached.
 */
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace WPA_PanoramaImage {
    public class SubClickBehavior : Behavior<Panel> {
        Button child;
        bool buttonclick;

        protected override void OnAttached() {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonDown);
            this.AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(AssociatedObject_MouseLeftButtonUp);
            this.AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);

        }

        void AssociatedObject_MouseLeave(object sender, MouseEventArgs e) {
            if (child != null) {
                VisualStateManager.GoToState(child, "Normal", true);            
            }
            buttonclick = false;
        }

        void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (child != null) {
                VisualStateManager.GoToState(child, "Normal", true);            
            }
            // The click fires only if the press started on this panel and the pointer did not
            // leave it in between; a disabled button never sets the flag, and each click uses it up.
            if (buttonclick) {
                buttonclick = false;
                // The button's automation peer exposes an invoke pattern, and invoking it fires
                // the button as a tap would.
                var peer = new System.Windows.Automation.Peers.ButtonAutomationPeer(child);
                var invokeProv = peer.GetPattern(System.Windows.Automation.Peers.PatternInterface.Invoke)
                                     as System.Windows.Automation.Provider.IInvokeProvider;
                invokeProv.Invoke();
            }
        }

        void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (child == null) {
                // The loop keeps overwriting child, so with several buttons the last one found
                // wins. Once a button is found, it is never searched for again.
                foreach (FrameworkElement fe in AssociatedObject.Children) {
                    if (fe is Button)
                        child = fe as Button;
                }
                // A panel without a Button ignores the press and searches again on the next one.
                if (child == null) return;
            }
            if (!child.IsEnabled) return;
            VisualStateManager.GoToState(child, "Pressed", true);
            buttonclick = true;
        }
    }
}
