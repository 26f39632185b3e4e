/*
 * Reads named properties from the bound queue's property bag and reports them as XML. The input
 * names properties under PARAM/PROPERTIES, each by its name attribute, and an optional PARAM/QUEUE
 * must match the context's queue name. The result goes to the shared output slot the argument
 * names. It is RESULT with RETURN SUCCESS, the queue name, and a PROPERTY element for each
 * property that reads back non-empty. Any failure outside the per-property loop replaces this with
 * RETURN FAIL, the exception's HRESULT in hex and its message.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    class UCDEGetQPB : IUCDEFunction
    {
        public void Run(InterfaceArgument argument)
        {
            PropertiesArgument propertiesArg = (argument as PropertiesArgument);
            CallingXMLArgument inArg = propertiesArg.InDataArg;
            CallingXMLArgument outArg = propertiesArg.OutResultArg;
            IPrinterExtensionContext context = propertiesArg.ExtensionContext;
            // The bag is fetched before the try, so a failure here leaves Run without writing any
            // result.
            IPrinterPropertyBag printerPropertyBag = GetPropertyBag(context);
            try
            {
                XDocument doc = XDocument.Parse(inArg.XmlDocument.ToString());
                // property names
                List<XElement> elements = doc.Element("PARAM").Element("PROPERTIES").Elements().ToList();
                string queueName = doc.Element("PARAM")?.Element("QUEUE")?.Value;
                string curQueueName = context.Queue.Name;
                XElement outputDoc = new XElement("RESULT");
                outputDoc.Add(new XElement("RETURN", "SUCCESS"));
                outputDoc.Add(new XElement("QUEUE", curQueueName));
                XElement propertiesRet = new XElement("PROPERTIES");
                // check the target queue name
                if (!string.IsNullOrEmpty(queueName) && !string.Equals(queueName, curQueueName))
                {
                    throw new Exception("Queue name is different!");
                }
                foreach (XElement node in elements)
                {
                    try
                    {
                        // A missing name attribute or a failed read skips only this property; the
                        // others are still returned.
                        string propName = node.Attribute("name").Value;
                        string val = printerPropertyBag.GetString(propName);
                        if (!string.IsNullOrEmpty(val))
                        {
                            XElement childProp = new XElement("PROPERTY", new XAttribute("name", propName), val);
                            propertiesRet.Add(childProp);
                        }
                    }
                    catch (Exception ex)
                    {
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
                // For example, an HResult of -2147024894 is written as 0x80070002, because
                // ToString("X") prints the two's-complement bits.
                string code = "0x" + e.HResult.ToString("X");
                errDoc.Add(new XElement("CODE", code));
                errDoc.Add(new XElement("MESSAGE", e.Message));
                AggregationModel.SetString(outArg.Name, errDoc.ToString());
            }
        }

        /// <summary>
        /// The bag that the properties are read from: the queue's.
        /// </summary>
        protected virtual IPrinterPropertyBag GetPropertyBag(IPrinterExtensionContext context)
        {
            return context.Queue.GetProperties();
        }
    }
}
