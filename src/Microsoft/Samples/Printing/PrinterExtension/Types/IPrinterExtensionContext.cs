/*
 * The queue that a function runs for, with its user and driver property bags.
 */
namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    public interface IPrinterExtensionContext
    {
        IPrinterQueue Queue { get; }
        IPrinterPropertyBag UserProperties { get; }
        IPrinterPropertyBag DriverProperties { get; }
    }
}
