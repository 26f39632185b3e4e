/*
 * A print queue, with its name and its queue property bag.
 */
namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    public interface IPrinterQueue
    {
        string Name { get; }
        IPrinterPropertyBag GetProperties();
    }
}
