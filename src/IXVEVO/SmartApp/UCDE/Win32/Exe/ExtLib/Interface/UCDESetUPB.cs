/*
 * Writes name/value pairs from the input XML into the context's user property bag as strings. An
 * optional PARAM/QUEUE must equal the bound queue's name. Then each PROPERTIES child is stored
 * under its name attribute with its text value, empty values included. The outcome goes to the
 * output slot the argument names: SUCCESS, or FAIL with the HRESULT and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    class UCDESetUPB : IUCDEFunction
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
                // Properties are written one at a time with no rollback: if a later element lacks
                // a name attribute, earlier ones stay set while the result reports FAIL.
                foreach (var node in properties)
                {
                    var propName = node.Attribute("name").Value;
                    var propVal = node.Value;
                    context.UserProperties.SetString(propName, propVal);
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
