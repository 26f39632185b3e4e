using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Samples.Printing.PrinterExtension.Types;
using Microsoft.Samples.Printing.PrinterExtension;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete.Functions
{
    class UCDEGetUPBToFile : IUCDEFunction
    {
        /// <summary>
        /// Each PROPERTY element's text is a file path. The user property string under the
        /// element's name attribute is written into that file.
        /// </summary>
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
                IPrinterPropertyBag printerPropertyBag = GetPropertyBag(context);
                // property
                List<XElement> properties = doc.Element("PARAM").Element("PROPERTIES").Elements().ToList();
                // A property that can't be read stops the loop, and the files written before it stay.
                foreach (var node in properties)
                {
                    var propName = node.Attribute("name").Value;
                    var filePath = node.Value;
                    File.WriteAllText(filePath, printerPropertyBag.GetString(propName));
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

        /// <summary>
        /// The bag that the properties are read from: the user's.
        /// </summary>
        protected virtual IPrinterPropertyBag GetPropertyBag(IPrinterExtensionContext context)
        {
            return context.UserProperties;
        }
    }
}
