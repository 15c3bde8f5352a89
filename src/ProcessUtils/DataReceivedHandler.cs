/*
 * Same signature as PrintClient's handler, with PrintClient.DataReceivedEventArgs resolved through
 * the using directive.
 */
using PrintClient;

namespace ProcessUtils {

    public delegate void DataReceivedHandler(object sender, DataReceivedEventArgs e);
}
