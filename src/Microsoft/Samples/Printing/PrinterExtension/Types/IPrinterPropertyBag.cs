/*
 * String values of a bag, read and written by property name.
 */
namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    public interface IPrinterPropertyBag
    {
        string GetString(string propertyName);
        void SetString(string propertyName, string value);
    }
}
