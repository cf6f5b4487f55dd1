/*
 * Ties a piece of UI to the window that contains it. At construction, outside design mode, it
 * finds the containing window, searches that window's logical tree for a status bar error item,
 * and registers the piece with the window, which must implement IPartialOwner. The message and
 * exception setters then forward to that status bar item and do nothing when none was found.
 */
using System.Windows;

namespace EVDEVAN.Core.WPF {
    public class PartialWindowHelper {

        public Window ContainingWindow {
            get {
                return pw_containing_window;
            }
        }

        public StatusBarErrorItem StatusBarErrorItem {
            get {
                return pw_status_bar_error_item;
            }
        }
        
        public PartialWindowHelper(DependencyObject partialWindow) {
            // In design mode nothing is looked up, so both properties stay null and every setter
            // does nothing.
            if (!Helpers.IsInDesignMode(partialWindow)) {
                pw_containing_window = Window.GetWindow(partialWindow);
                // The search starts at the window's Content, not at the window itself.
                pw_status_bar_error_item = (StatusBarErrorItem)(object)FindChildByType((DependencyObject)pw_containing_window.Content, typeof(StatusBarErrorItem));

                IPartialOwner partialOwner = pw_containing_window as IPartialOwner;

                if (partialOwner == null) {
                    throw new System.InvalidOperationException("Partial window owner does not implement IPartialOwner");
                }

                // The partial window must also implement IPartialWindow, or this cast throws.
                partialOwner.RegisterPartialWindow((IPartialWindow)(object)partialWindow);
            }
        }

        /// <summary>
        /// Checks current, then all its direct logical children, before descending into each child
        /// in turn. Matching is on exact type, so subclasses of targetType are not found. Returns
        /// null when nothing matches.
        /// </summary>
        public DependencyObject FindChildByType(DependencyObject current, System.Type targetType) {
            if (current.GetType() == targetType) {
                return current;
            }

            foreach (object childObject in LogicalTreeHelper.GetChildren(current)) {
                DependencyObject child = childObject as DependencyObject;

                if (child != null && child.GetType() == targetType) {
                    return child;
                }
            }

            foreach (object childObject in LogicalTreeHelper.GetChildren(current)) {
                DependencyObject child = childObject as DependencyObject;

                if (child == null) {
                    continue;
                }

                DependencyObject found = FindChildByType(child, targetType);

                if (found != null) {
                    return found;
                }
            }

            return null;
        }

        public void SetErrorMessage(string message) {
            if (StatusBarErrorItem != null) {
                StatusBarErrorItem.SetErrorMessage(message);
            }
        }

        public void SetException(System.Exception ex) {
            // Uses the exception's own message as the displayed text.
            SetException(ex, ex.Message);
        }

        public void SetException(System.Exception ex, string message) {
            if (StatusBarErrorItem != null) {
                StatusBarErrorItem.SetException(ex, message);
            }
        }

        public void SetInfoMessage(string message) {
            if (StatusBarErrorItem != null) {
                StatusBarErrorItem.SetInfoMessage(message);
            }
        }

        public void SetWarningMessage(string message) {
            if (StatusBarErrorItem != null) {
                StatusBarErrorItem.SetWarningMessage(message);
            }
        }


        #region Fields
        private StatusBarErrorItem pw_status_bar_error_item;
        private Window pw_containing_window;
        #endregion
    }
}
