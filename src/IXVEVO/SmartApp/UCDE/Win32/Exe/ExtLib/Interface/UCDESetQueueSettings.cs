/*
 * Applies comment, location and name changes from the input XML to the bound queue through the
 * print system API. After the optional PARAM/QUEUE check, every PROPERTIES child is read by its
 * name attribute. Only Comment, Location and Name with non-empty values are applied, and all
 * others are skipped. The queue is opened with administrate rights and every change is committed
 * once at the end, so SUCCESS is written only after the commit succeeds. Any exception writes FAIL
 * with the HRESULT in hex and the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Printing;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    class UCDESetQueueSettings : IUCDEFunction
    {
        public void Run(InterfaceArgument argument)
        {
            PropertiesArgument propertiesArg = (argument as PropertiesArgument);
            CallingXMLArgument inArg = propertiesArg.InDataArg;
            CallingXMLArgument outArg = propertiesArg.OutResultArg;
            IPrinterExtensionContext context = propertiesArg.ExtensionContext;
            try
            {
                XDocument doc = XDocument.Parse(inArg.XmlDocument.ToString());
                string queueName = doc.Element("PARAM")?.Element("QUEUE")?.Value;
                string curQueueName = context.Queue.Name;
                if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                {
                    throw new Exception("Queue name is different!");
                }
                // property
                List<XElement> properties = doc.Element("PARAM").Element("PROPERTIES").Elements().ToList();
                // PrintServer with no arguments is the local server; both it and the queue are
                // disposed even when Commit throws.
                using (PrintServer server = new PrintServer())
                {
                    // Administrate rights are needed to change these attributes; a caller without
                    // them gets an exception here and a FAIL result.
                    using (var queue = new PrintQueue(server, context.Queue.Name, PrintSystemDesiredAccess.AdministratePrinter))
                    {
                        foreach (var node in properties)
                        {
                            // A repeated name leaves its last non-empty value on the queue. An
                            // element without a name attribute throws before Commit, so no change
                            // from this call is applied.
                            var propName = node.Attribute("name").Value;
                            var propVal = node.Value;
                            if (!string.IsNullOrEmpty(propVal))
                            {
                                switch (propName)
                                {
                                    case "Comment":
                                        queue.Comment = propVal;
                                        break;
                                    case "Location":
                                        queue.Location = propVal;
                                        break;
                                    case "Name":
                                        queue.Name = propVal;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        queue.Commit();
                    }
                }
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
