/*
 * Defines two completion argument types for asynchronous SQL browse operations. Each extends
 * AsyncCompletedEventArgs with a result payload next to the standard error, cancellation flag and
 * user state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EVDEVAN.Core.Service;

namespace EVDEVAN.Core.WPF {
    public class SQLBrowseBoolEventArgs : AsyncCompletedEventArgs {
        private bool sqlbbea_result;
        public bool Result { get { return this.sqlbbea_result; } }
        /// <summary>
        /// The boolean result is stored beside the base fields and exposed read-only through
        /// Result.
        /// </summary>
        public SQLBrowseBoolEventArgs( bool result, Exception error, bool cancelled, object userState) : base( error, cancelled, userState) {
            this.sqlbbea_result = result;
        }
    }

    public class SQLBrowseCompletedEventArgs : AsyncCompletedEventArgs {
        private List<SQLBrosweInstance> sqlbcea_instances;
        public List<SQLBrosweInstance> Instances { get { return this.sqlbcea_instances; } }
        /// <summary>
        /// The list passed in is stored and returned by Instances as the same reference, so callers
        /// share one list object.
        /// </summary>
        public SQLBrowseCompletedEventArgs( List<SQLBrosweInstance> instances, Exception error, bool cancelled, object userState) : base( error, cancelled, userState) {
            this.sqlbcea_instances = instances;
        }
    }
}
