/*
 * Defines two fixed GUIDs, PrintPreferences and DriverEvent, as static fields so code can refer to
 * them by name.
 */
using Defs = Microsoft.Samples.Printing.PrinterExtension.Types;

namespace Microsoft.Samples.Printing.PrinterExtension.Types
{
    public static class PrinterExtensionReason
    {
        public static System.Guid PrintPreferences = new System.Guid("{EC8F261F-267C-469F-B5D6-3933023C29CC}");
        public static System.Guid DriverEvent = new System.Guid("{23BB1328-63DE-4293-915B-A6A23D929ACB}");
    }
}
