/*
 * Exception with a fixed message reporting an asynchronous operation already running.
 */
using System;

namespace ProcessUtils {

    public class AlreadyRunningException : ApplicationException {
        public AlreadyRunningException() : base("Asynchronous operation already running") {        }
    }

}
