/*
 * Replaces the bound queue's user print ticket with one merged from a print ticket file named in
 * PARAM/PT. The file is loaded as an XML document, saved into a memory stream and turned into a
 * PrintTicket. The queue then merges that ticket over the current user ticket and validates the
 * result. The validated ticket is set as the queue's user ticket and committed, and a RESULT
 * document with SUCCESS or FAIL is written to the output slot.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Printing;
using System.IO;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    class UCDESetUserSettings : IUCDEFunction
    {
        public void Run(InterfaceArgument argument)
        {
            PropertiesArgument propertiesArg = (argument as PropertiesArgument);
            CallingXMLArgument inArg = propertiesArg.InDataArg;
            CallingXMLArgument outArg = propertiesArg.OutResultArg;
            IPrinterExtensionContext context = propertiesArg.ExtensionContext;
            try
            {
                PrintServer pServer = new LocalPrintServer();
                PrintQueue pQueue = pServer.GetPrintQueue(context.Queue.Name);
                PrintTicket oldTicket = pQueue.UserPrintTicket;
                oldTicket.GetXmlStream();
                XmlDocument defaultPT = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities referenced
                // by the ticket file.
                defaultPT.XmlResolver = null;
                XDocument doc = XDocument.Parse(inArg.XmlDocument.ToString());
                string queueName = doc.Element("PARAM")?.Element("QUEUE")?.Value;
                string curQueueName = context.Queue.Name;
                if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                {
                    throw new Exception("Queue name is different!");
                }
                var ptPath = doc.Element("PARAM").Element("PT").Value;
                string userPT = System.IO.File.ReadAllText(ptPath);
                defaultPT.LoadXml(userPT);
                MemoryStream xmlStream = new MemoryStream();
                defaultPT.Save(xmlStream);
                xmlStream.Flush();
                // The stream is rewound to the start so the PrintTicket constructor reads the
                // whole saved document.
                xmlStream.Position = 0;
                PrintTicket newTicket = new PrintTicket(xmlStream);
                // Settings in the new ticket override the old one wherever both set them.
                // Validation adjusts values the device cannot support, so the committed ticket may
                // differ from the file.
                ValidationResult vr = pQueue.MergeAndValidatePrintTicket(oldTicket, newTicket);
                pQueue.UserPrintTicket = vr.ValidatedPrintTicket;
                pQueue.Commit();
                XElement outputDoc = new XElement("RESULT");
                outputDoc.Add(new XElement("RETURN", "SUCCESS"));
                AggregationModel.SetString(outArg.Name, outputDoc.ToString());
            }
            catch (Exception e)
            {
                // build result
                XElement errDoc = new XElement("RESULT");
                errDoc.Add(new XElement("RETURN", "FAIL"));
                string code = "0x" + e.HResult.ToString("X");
                errDoc.Add(new XElement("CODE", code));
                errDoc.Add(new XElement("MESSAGE", e.Message));
                AggregationModel.SetString(outArg.Name, errDoc.ToString());
            }
        }
    }
}
