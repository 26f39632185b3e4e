/*
 * Writes the current user print ticket of the printer queue to a file path named in the input XML,
 * then reports the outcome to shared memory. Run serialises the queue's UserPrintTicket through
 * System.Printing and checks the optional QUEUE name against the context's queue. It writes the
 * ticket XML to the PT path and stores RESULT with RETURN SUCCESS under the output argument's
 * region name. Any exception inside the try stores RETURN FAIL with a hex CODE and the MESSAGE
 * instead.
 */
using System; 
using System.IO;
using System.Printing; 
using System.Xml.Linq;  

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib
{
    namespace Interface
    {
        class UCDEGetUserSettings : IUCDEFunction
        {
            public void Run(InterfaceArgument argument)
            {
                PropertiesArgument arg = argument as PropertiesArgument;
                CallingXMLArgument inData = arg.InDataArg;
                CallingXMLArgument outResult = arg.OutResultArg;
                
                Microsoft.Samples.Printing.PrinterExtension.Types.IPrinterExtensionContext context = arg.ExtensionContext;

                try
                {
                    var localPrintServer = new LocalPrintServer();
                    var printQueue = localPrintServer.GetPrintQueue(context.Queue.Name);
                    var printTicket = printQueue.UserPrintTicket;
                    // The ticket is read before the queue check, so an error from either step ends
                    // in the same FAIL result.
                    var pt = new StreamReader(printTicket.GetXmlStream()).ReadToEnd();

                    XDocument parseArg = XDocument.Parse(inData.XmlDocument.ToString());

                    // The input root must be PARAM; an absent or empty QUEUE skips the comparison.
                    string queueName = parseArg.Element("PARAM")?.Element("QUEUE")?.Value;
                    string curQueueName = context.Queue.Name;

                    if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                    {
                        throw new Exception("Queue name is different!");
                    }

                    // No encoding is passed here, so File.WriteAllText writes UTF-8 without a byte
                    // order mark, unlike the capabilities file, which is written with
                    // Encoding.UTF8.
                    File.WriteAllText(parseArg.Element("PARAM").Element("PT").Value, pt);

                    XElement result = new XElement("RESULT");
                    result.Add(new XElement("RETURN", "SUCCESS"));

                    AggregationModel.SetString(outResult.Name, result.ToString());
                }
                catch(Exception e)
                {
                    XElement result = new XElement("RESULT");
                    result.Add(new XElement("RETURN", "FAIL"));
                    var code = "0x" + e.HResult.ToString("X");
                    result.Add(new XElement("CODE", code));
                    result.Add(new XElement("MESSAGE", e.Message));

                    AggregationModel.SetString(outResult.Name, result.ToString());
                }
            }
        }
    }
}
