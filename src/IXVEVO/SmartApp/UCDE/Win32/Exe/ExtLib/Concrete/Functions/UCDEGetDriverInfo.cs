/*
 * Answers a request for the queue's driver information. It checks the optional QUEUE against the
 * context's queue and reads the driver's DRIVER_INFO_3 through UCDESetDestDeviceInfo. It then
 * writes a RESULT with SUCCESS, the queue name and one PROPERTY per field. Any exception inside
 * the try instead ends in a FAIL RESULT that carries its HResult and message.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete.Functions
{
    class UCDEGetDriverInfo : IUCDEFunction
    {
        /// <summary>
        /// Reads the queue's driver as DRIVER_INFO_3 and returns each field that has a value as a
        /// PROPERTY named after the field, together with the current queue name.
        /// </summary>
        public void Run(InterfaceArgument argument)
        {
            // The argument must be a PropertiesArgument. These reads sit outside the try, so a
            // failure here writes no RESULT.
            PropertiesArgument propertiesArg = (argument as PropertiesArgument);
            CallingXMLArgument inArg = propertiesArg.InDataArg;
            CallingXMLArgument outArg = propertiesArg.OutResultArg;
            IPrinterExtensionContext context = propertiesArg.ExtensionContext;
            try
            {
                XDocument doc = XDocument.Parse(inArg.XmlDocument.ToString());
                string queueName = doc.Element("PARAM")?.Element("QUEUE")?.Value;
                string curQueueName = context.Queue.Name;
                // A missing or empty QUEUE skips the check; otherwise the names must match
                // exactly, case included.
                if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                {
                    throw new Exception("Queue name is different!");
                }
                var driverInfo = UCDESetDestDeviceInfo.GetPrinterDriverInfo3(curQueueName);
                XElement outputDoc = new XElement("RESULT");
                outputDoc.Add(new XElement("RETURN", "SUCCESS"));
                outputDoc.Add(new XElement("QUEUE", curQueueName));
                XElement propertiesRet = new XElement("PROPERTIES");
                foreach (FieldInfo field in typeof(UCDESetDestDeviceInfo.DRIVER_INFO_3).GetFields())
                {
                    // A field that is null or whose text is empty is left out, while a non-null
                    // number always appears, even zero.
                    string val = field.GetValue(driverInfo)?.ToString();
                    if (!string.IsNullOrEmpty(val))
                    {
                        propertiesRet.Add(new XElement("PROPERTY", new XAttribute("name", field.Name), val));
                    }
                }
                outputDoc.Add(propertiesRet);
                AggregationModel.SetString(outArg.Name, outputDoc.ToString());
            }
            catch (Exception e)
            {
                // build result
                XElement errDoc = new XElement("RESULT");
                errDoc.Add(new XElement("RETURN", "FAIL"));
                // For example, an HResult of -2147024894 formats as 80070002, giving CODE
                // 0x80070002.
                string code = "0x" + e.HResult.ToString("X");
                errDoc.Add(new XElement("CODE", code));
                errDoc.Add(new XElement("MESSAGE", e.Message));
                AggregationModel.SetString(outArg.Name, errDoc.ToString());
            }
        }
    }
}
