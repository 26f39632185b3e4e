/*
 * Each test seeds the queue's bags or temporary files, calls Run with a calling type and PROPERTY
 * elements, and then checks RETURN and what changed. Run blocks until the enumeration handler has
 * run every reported context, and only then reads and parses the result map, which it disposes
 * after that read.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete;
using Microsoft.Samples.Printing.PrinterExtension;
using Xunit;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.Tests
{
    /// <summary>
    /// Runs each function as UCDEPrinterManager.OnPrinterEnumEvent does, for a queue installed in the
    /// stand-in spooler, and reads its RESULT back from the result map that the test holds as the caller.
    /// </summary>
    public class FunctionTests
    {
        /// <summary>
        /// The same size is used to create the result map, is passed to the function, and is passed
        /// to GetString, so all three agree.
        /// </summary>
        private const long ResultSize = 4096;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own queue with empty
        /// bags.
        /// </summary>
        private readonly PrinterExtensionLib.PrinterQueue _queue = new PrinterExtensionLib.PrinterQueue("Office", Guid.NewGuid());

        public FunctionTests()
        {
            // The static list is never cleared here, but each queue has a new Guid, so enumerating
            // by this driver ID finds only this queue.
            PrinterExtensionLib.PrinterExtensionManager.InstalledQueues.Add(_queue);
        }

        private XElement Run(CallingTypeEnum type, string queueName, params XElement[] properties)
        {
            // A fresh map name per call keeps tests from opening each other's maps.
            string resultName = "UCDE_RESULT_" + Guid.NewGuid().ToString("N");
            // CreateNew makes the test the map's creator and throws if the name already exists.
            using (MemoryMappedFile resultMap = MemoryMappedFile.CreateNew(resultName, ResultSize))
            {
                var param = new XElement("PARAM", new XElement("QUEUE", queueName), new XElement("PROPERTIES", properties));
                var argument = new PropertiesArgument(type,
                    new CallingXMLArgument(CallingXMLArgumentType.InData, "UCDE_IN", param, 0),
                    new CallingXMLArgument(CallingXMLArgumentType.OutResult, resultName, null, ResultSize));
                var factory = new UCDEFunctionCreateFactory();
                var manager = new PrinterExtensionManager();
                var enumerated = new ManualResetEventSlim();
                // The context goes onto the argument before Run, because each function takes its
                // queue and its bags from the argument.
                manager.OnPrinterQueuesEnumerated += (sender, eventArgs) =>
                {
                    foreach (var context in eventArgs)
                    {
                        argument.SetPrinterInformation(context);
                        // If the factory gives null for this calling type, nothing runs and the
                        // map holds no RESULT.
                        factory.CreateUCDEFunction(argument.ArgumentType)?.Run(argument);
                    }
                    // Setting this after the loop means Wait returns only once every reported
                    // context has run.
                    enumerated.Set();
                };
                manager.EnableEvents(_queue.DriverId);
                // Waits up to ten seconds; a timeout fails the test before the map is read.
                Assert.True(enumerated.Wait(10000));
                manager.DisableEvents();
                // NUL characters are dropped because XElement.Parse rejects them, and the read
                // happens inside the using while the map still exists.
                return XElement.Parse(AggregationModel.Instance.GetString(resultName, ResultSize).Replace("\0", string.Empty));
            }
        }

        private static XElement Property(string name, string value)
        {
            return new XElement("PROPERTY", new XAttribute("name", name), value);
        }

        private static string TempFile(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static string ReturnOf(XElement result)
        {
            return result.Element("RETURN").Value;
        }

        private static string[] PropertiesOf(XElement result)
        {
            return result.Element("PROPERTIES").Elements("PROPERTY")
                .Select(property => property.Attribute("name").Value + "=" + property.Value).ToArray();
        }

        [Fact]
        public void SetUPBStoresEachPropertyInTheUserBag()
        {
            Assert.Equal("SUCCESS", ReturnOf(Run(CallingTypeEnum.SETUPB, "Office", Property("Toner", "Black"), Property("Tray", "2"))));

            Assert.Equal("Black", _queue.UserProperties.GetString("Toner"));
            Assert.Equal("2", _queue.UserProperties.GetString("Tray"));
        }

        [Fact]
        public void AnotherQueueNameFailsAndChangesNothing()
        {
            // Lobby differs from the queue's name Office, so the function throws before it stores
            // anything.
            XElement result = Run(CallingTypeEnum.SETUPB, "Lobby", Property("Toner", "Black"));

            Assert.Equal("FAIL", ReturnOf(result));
            Assert.Equal("Queue name is different!", result.Element("MESSAGE").Value);
            // The in-memory bag throws ArgumentException for a name it lacks, which proves Toner
            // was never set.
            Assert.Throws<ArgumentException>(() => _queue.UserProperties.GetString("Toner"));
        }

        [Fact]
        public void GetQPBReturnsTheQueueBagsValuesAndLeavesOutAMissingName()
        {
            _queue.GetProperties().SetString("Model", "M400");
            _queue.GetProperties().SetString("Location", "2F");

            // Serial is not in the queue bag, so the expected list holds only Model and Location,
            // in request order.
            XElement result = Run(CallingTypeEnum.GETQPB, "Office", Property("Model", ""), Property("Serial", ""), Property("Location", ""));

            Assert.Equal("SUCCESS", ReturnOf(result));
            Assert.Equal("Office", result.Element("QUEUE").Value);
            Assert.Equal(new[] { "Model=M400", "Location=2F" }, PropertiesOf(result));
        }

        [Fact]
        public void GetUPBReturnsTheUserBagsValues()
        {
            _queue.UserProperties.SetString("Toner", "Black");
            _queue.UserProperties.SetString("Tray", "2");
            // Tray 1 in the queue bag must not show up: GETUPB reads the user bag, so Tray=2 is
            // expected.
            _queue.GetProperties().SetString("Tray", "1");

            XElement result = Run(CallingTypeEnum.GETUPB, "Office", Property("Toner", ""), Property("Tray", ""));

            Assert.Equal("SUCCESS", ReturnOf(result));
            Assert.Equal(new[] { "Toner=Black", "Tray=2" }, PropertiesOf(result));
        }

        [Fact]
        public void SetUPBWithFileStoresEachFilesText()
        {
            // Here each PROPERTY's text is a file path, and the file's text is what gets stored.
            XElement result = Run(CallingTypeEnum.SETUPBWITHFILE, "Office",
                Property("JsonDeviceCaps", TempFile("{\"duplex\":true}")), Property("DevicePropertyBag", TempFile("<bag/>")));

            Assert.Equal("SUCCESS", ReturnOf(result));
            Assert.Equal("{\"duplex\":true}", _queue.UserProperties.GetString("JsonDeviceCaps"));
            Assert.Equal("<bag/>", _queue.UserProperties.GetString("DevicePropertyBag"));
        }

        [Fact]
        public void GetUPBToFileWritesEachUserPropertyIntoItsFile()
        {
            _queue.UserProperties.SetString("Toner", "Black");
            _queue.UserProperties.SetString("Tray", "2");
            string tonerFile = TempFile("");
            string trayFile = TempFile("");

            // The files already exist and are empty, and the function overwrites them with the
            // user values.
            XElement result = Run(CallingTypeEnum.GETUPBTOFILE, "Office", Property("Toner", tonerFile), Property("Tray", trayFile));

            Assert.Equal("SUCCESS", ReturnOf(result));
            Assert.Equal("Black", File.ReadAllText(tonerFile));
            Assert.Equal("2", File.ReadAllText(trayFile));
        }

        [Fact]
        public void GetDPBToFileWritesEachDriverPropertyIntoItsFile()
        {
            _queue.DriverProperties.SetString("DriverVersion", "4.1");
            _queue.DriverProperties.SetString("Model", "M400");
            // A user-bag Model of "user" checks that GETDPBTOFILE reads the driver bag, which
            // gives M400.
            _queue.UserProperties.SetString("Model", "user");
            string versionFile = TempFile("");
            string modelFile = TempFile("");

            XElement result = Run(CallingTypeEnum.GETDPBTOFILE, "Office", Property("DriverVersion", versionFile), Property("Model", modelFile));

            Assert.Equal("SUCCESS", ReturnOf(result));
            Assert.Equal("4.1", File.ReadAllText(versionFile));
            Assert.Equal("M400", File.ReadAllText(modelFile));
        }

        [Fact]
        public void GetDPBToFileFailsWithFileNotFoundForANameTheDriverBagLacks()
        {
            XElement result = Run(CallingTypeEnum.GETDPBTOFILE, "Office", Property("Missing", TempFile("")));

            Assert.Equal("FAIL", ReturnOf(result));
            // 0x80070002 is the HResult of FileNotFoundException, formatted with the 0x prefix as
            // the catch blocks do.
            Assert.Equal("0x80070002", result.Element("CODE").Value);
        }
    }
}
