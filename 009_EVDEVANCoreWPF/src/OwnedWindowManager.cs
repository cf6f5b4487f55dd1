/*
 * Keeps a set of owned windows, guards add, remove and lookup with a lock on the set itself, and
 * asks the windows in turn whether closing may go ahead.
 */
using System.Collections.Generic;

namespace EVDEVAN.Core.WPF {
    public class OwnedWindowManager : HashSet<IOwnedWindow> {
        public OwnedWindowManager() {
        }

        public new void Add(IOwnedWindow ownedWindow) {
            lock (this) {                
                base.Add(ownedWindow);
            }
        }
        /// <summary>
        /// Stops at the first window that refuses, so later windows are not asked; an empty set
        /// returns true.
        /// </summary>
        public bool CanClose(bool forceClose) {
            lock (this) {
                foreach (IOwnedWindow ownedWindow in this) {
                    if (!ownedWindow.CanClose(forceClose)) {
                        return false;
                    }
                }

                return true;
            }
        }

        public new bool Contains(IOwnedWindow ownedWindow) {
            lock (this) {
                return base.Contains(ownedWindow);
            }
        }

        public new void Remove(IOwnedWindow ownedWindow) {
            lock (this) {
                base.Remove(ownedWindow);
            }
        }
    }
}
