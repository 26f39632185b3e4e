namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    /// <summary>
    /// A bidi response of a print queue and its status.
    /// </summary>
    public class PrinterQueueEventArgs : System.EventArgs
    {
        private readonly string _response;
        private readonly int _status;

        public PrinterQueueEventArgs(string response, int status)
        {
            _response = response;
            _status = status;
        }
    }
}
