/*
 * Hands a device's capability data to a helper loaded from the queue's driver folder, which caches
 * print capabilities for the bound queue. Run reads two file paths from the input XML and loads
 * both files as text. It fetches the queue's print capabilities for its user print ticket, then
 * finds the driver's data-file folder through the spooler calls in GetPrinterDriverInfo3. From
 * that folder it loads an assembly by reflection and calls its static CachePrintCapabilities with
 * the two texts, the context's user property bag and the capabilities XML. A true return writes
 * SUCCESS; anything else, including any exception, writes FAIL with code and message.
 */
using Microsoft.Samples.Printing.PrinterExtension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    class UCDESetDestDeviceInfo : IUCDEFunction
    {
        /// <summary>
        /// Managed mirror of the spooler's level-3 driver record; the field order and Auto charset
        /// must match what GetPrinterDriver writes for level 3.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DRIVER_INFO_3
        {
            public UInt32 cVersion;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pConfigFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pHelpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDependentFiles;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pDefaultDataType;
        }

        private const int PRINTER_SERVER_ADMINISTRATOR = 0x00000001;
        private const int PRINTER_ACCESS_ADMINISTRATOR = 0x00000004;
        private const int PRINTER_ACCESS_USE = 0x00000008;
        private const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        /// <summary>
        /// Combined rights: 0x000F0000 | 0x4 | 0x8 gives 0x000F000C.
        /// </summary>
        private const int PRINTER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED |
                                               PRINTER_ACCESS_ADMINISTRATOR | PRINTER_ACCESS_USE);

        [DllImport("winspool.drv", EntryPoint = "EnumPrinterDrivers", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EnumPrinterDrivers(
            string pName,
            string pEnvironment,
            uint level,
            IntPtr pDriverInfo,
            uint cdBuf,
            ref uint pcbNeeded,
            ref uint pcReturned);

        /// <summary>
        /// Passed by reference to OpenPrinter; zero pointers for data type and devmode request no
        /// overrides, so only the access mask matters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int OpenPrinter(
            string pPrinterName,
            out IntPtr phPrinter,
            ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern int ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterDriver", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetPrinterDriver(
            IntPtr hPrinter,
            string pEnvironment,
            uint level,
            IntPtr pDriverInfo,
            uint cdBuf,
            ref uint pcbNeeded);

        /// <summary>
        /// Returns the level-3 driver record for the given queue name, or a default struct with
        /// null strings when the queue cannot be opened.
        /// </summary>
        internal static DRIVER_INFO_3 GetPrinterDriverInfo3(string drvName)
        {
            IntPtr hPrinter;
            DRIVER_INFO_3 info = new DRIVER_INFO_3();
            // Reading the driver needs only use rights, so a standard user can open the queue.
            PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS()
            {
                pDatatype = IntPtr.Zero,
                pDevMode = IntPtr.Zero,
                DesiredAccess = PRINTER_ACCESS_USE
            };
            // OpenPrinter returns nonzero on success; only an opened handle is closed.
            if (OpenPrinter(drvName, out hPrinter, ref defaults) != 0)
            {
                try
                {
                    uint neededSize = 0;
                    // The first call only asks for the size: with a zero-length buffer it must
                    // fail and put the required byte count in neededSize.
                    if (GetPrinterDriver(hPrinter, null, 3, IntPtr.Zero, 0, ref neededSize) == true)
                    {
                        throw new Exception("GetPrinterDriver should fail!");
                    }
                    // Only ERROR_INSUFFICIENT_BUFFER means the size query worked; any other error
                    // code is raised as a Win32Exception carrying that error.
                    int errorCode = Marshal.GetLastWin32Error();
                    const int ERROR_INSUFFICIENT_BUFFER = 122;
                    if (errorCode != ERROR_INSUFFICIENT_BUFFER)
                    {
                        throw new System.ComponentModel.Win32Exception(errorCode);
                    }
                    // The buffer holds the struct plus the strings it points to, which is why the
                    // spooler-reported size is used instead of the struct size.
                    IntPtr buffer = Marshal.AllocHGlobal((int)neededSize);
                    try
                    {
                        // If the second call fails, info stays the default struct and is returned
                        // without raising.
                        if (GetPrinterDriver(hPrinter, null, 3, buffer, neededSize, ref neededSize))
                        {
                            Int64 dRet = 0;
                            if (Environment.Is64BitProcess)
                                dRet = buffer.ToInt64();
                            else
                                dRet = buffer.ToInt32();
                            Type type = typeof(DRIVER_INFO_3);
                            // The struct's strings are copied into managed memory here, so the buffer
                            // can be freed afterwards.
                            info = (DRIVER_INFO_3)Marshal.PtrToStructure(new IntPtr(dRet), type);
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
                finally
                {
                    // Also runs when the size query throws, so the handle is released on every
                    // path after a successful open.
                    ClosePrinter(hPrinter);
                }
            }
            return info;
        }

        public void Run(InterfaceArgument argument)
        {
            PropertiesArgument propertiesArg = (argument as PropertiesArgument);
            CallingXMLArgument inArg = propertiesArg.InDataArg;
            CallingXMLArgument outArg = propertiesArg.OutResultArg;

            // The concrete context type is needed for RealContext below; any other type makes this
            // null, and its first use throws into the FAIL branch.
            PrinterExtensionContext context =
                (propertiesArg.ExtensionContext as PrinterExtensionContext);
            try
            {
                XDocument doc = XDocument.Parse(inArg.XmlDocument.ToString());
                string queueName = doc.Element("PARAM")?.Element("QUEUE")?.Value;
                string curQueueName = context.Queue.Name;
                // An empty or absent QUEUE skips the check; otherwise the names must match
                // exactly, case included.
                if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                {
                    throw new Exception("Queue name is different!");
                }
                // Both paths stay empty unless the matching property appears, and ReadAllText on
                // an empty path throws ArgumentException, which ends in FAIL.
                string jsonDeviceCapsFile = string.Empty;
                string devicePropertyBagFile = string.Empty;
                // property
                List<XElement> properties = doc.Element("PARAM").Element("PROPERTIES").Elements().ToList();
                // When a name appears twice, the later element's path wins; unrecognised names are
                // ignored.
                foreach (var node in properties)
                {
                    var propName = node.Attribute("name").Value;
                    var filePath = node.Value;
                    if (string.Equals(propName, "JsonDeviceCaps"))
                    {
                        jsonDeviceCapsFile = filePath;
                        continue;
                    }
                    if (string.Equals(propName, "DevicePropertyBag"))
                    {
                        devicePropertyBagFile = filePath;
                        continue;
                    }
                }

                // Get string data
                var jsonDeviceCapsContent = File.ReadAllText(jsonDeviceCapsFile);
                var devicePropertyBagContent = File.ReadAllText(devicePropertyBagFile);

                // Get Driver information
                PrintServer pServer = new LocalPrintServer();
                PrintQueue pQueue = pServer.GetPrintQueue(context.Queue.Name);
                PrintTicket pt = pQueue.UserPrintTicket;

                // Capabilities are computed against the queue's current user print ticket, so they
                // reflect the user's present settings.
                System.Xml.Linq.XElement xmlPrinterCapabilities = System.Xml.Linq.XElement.Load(
                    pQueue.GetPrintCapabilitiesAsXml(pt));
                // Get driver names
                var driverInfo = GetPrinterDriverInfo3(context.Queue.Name);
                string installPath = string.Empty;
                // The extension library is loaded from the folder of the driver's data file only.
                // Without a full folder the DLL would be resolved from the current directory.
                if (!string.IsNullOrEmpty(driverInfo.pDataFile))
                    installPath = Path.GetDirectoryName(driverInfo.pDataFile);
                // An empty installPath is not rooted, so a queue that could not be opened, or a
                // driver with no data file, ends here in FAIL.
                if (!Path.IsPathRooted(installPath))
                    throw new FileNotFoundException("Driver install path is not found!");

                Assembly assembly = System.Reflection.Assembly.LoadFrom(Path.Combine(installPath, "IXVEVO.OneDriver.ClientInterfaceExtLib.dll"));
                // The type and method are looked up by exact name. A missing type leaves type
                // null, so GetMethod throws, while a missing method leaves isSuccess false.
                var type = assembly.GetType("IXVEVO.SUPD.V4.Ext.Lib.SUPDExtensionInteroper");
                var method= type.GetMethod("CachePrintCapabilities");
                bool isSuccess = false;
                if (method != null)
                {
                    // Invoked as static with a null target, and the result is unboxed to bool.
                    // Exceptions thrown by the helper arrive wrapped in TargetInvocationException.
                    isSuccess = (bool)method.Invoke(null, new object[] { jsonDeviceCapsContent, devicePropertyBagContent, context.RealContext.UserProperties, xmlPrinterCapabilities });
                }

                if (isSuccess)
                {
                    XElement outputDoc = new XElement("RESULT");
                    outputDoc.Add(new XElement("RETURN", "SUCCESS"));
                    AggregationModel.SetString(outArg.Name, outputDoc.ToString());
                }
                else
                {
                    // Reached both when the helper returns false and when the method was not
                    // found.
                    throw new Exception("Calling CachePrintCapabilities function is failed!");
                }
            }
            catch (Exception e)
            {
                XElement errDoc = new XElement("RESULT");
                errDoc.Add(new XElement("RETURN", "FAIL"));
                // A wrapped helper exception reports TargetInvocationException's own HResult and
                // message, not those of the inner exception.
                string code = "0x" + e.HResult.ToString("X");
                errDoc.Add(new XElement("CODE", code));
                errDoc.Add(new XElement("MESSAGE", e.Message));
                AggregationModel.SetString(outArg.Name, errDoc.ToString());
            }
        }
    }
}
