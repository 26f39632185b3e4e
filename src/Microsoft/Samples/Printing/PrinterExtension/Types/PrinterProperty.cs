namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    /// <summary>
    /// One named property of a property bag.
    /// </summary>
    public class PrinterProperty
    {
        private readonly IPrinterPropertyBag _bag;
        private readonly string _name;

        public PrinterProperty(IPrinterPropertyBag bag, string name)
        {
            _bag = bag;
            _name = name;
        }
    }
}
