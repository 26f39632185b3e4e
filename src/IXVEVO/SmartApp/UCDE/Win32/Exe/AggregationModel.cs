/*
 * Parses the WPF startup arguments of this helper process into a PropertiesArgument and moves XML
 * text between named shared-memory regions. ReadArgumentFromSharedMemory finds the calling type
 * after -t, then turns each -i and -r value of the form name:size into a CallingXMLArgument. Only
 * the -i argument is read from shared memory and parsed as XML. The -r argument only carries the
 * region name that handlers later pass to the static SetString when they write their RESULT XML.
 * The single model instance is built at type initialisation and reached through Instance, and the
 * printer extension context must be attached with SetPrinterInformation before any handler reads
 * it.
 */
using System; 
using System.Collections.Generic;
using System.Text;
using System.Windows;  
using System.Xml.Linq;    
using IXVEVO.SmartApp.UCDE.Common;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe
{
    /// <summary>
    /// AggregationModel는 UCDE 모듈 인자 구조체의 세부 구현을 제공 합니다.
    /// </summary>
    public class AggregationModel
    {
        /// <summary>
        /// Minimum number of startup arguments, which is room for three flag/value pairs such as
        /// -t, -i and -r.
        /// </summary>
        private const int MAX_PARAMS = 6;
        /// <summary>
        /// Maps a feature key to an XPath that selects the Option elements of that print schema
        /// feature; it is filled once in the private constructor.
        /// </summary>
        private readonly Dictionary<string, string> _XPathDictionary = new Dictionary<string, string>();

        private AggregationModel()
        {
            // UCDE 의 기능을 추후 확장 할 때 참고 할수 있는 데이터 모델 입니다.
            this._XPathDictionary.Add("JobManualDuplex", "//psf:Feature[@name='ns0000:JobManualDuplex']/psf:Option");
        }

        /// <summary>
        /// AggregationModel은 Singleton 으로 정의 되어 있습니다. 본 프로퍼티를 통해 Instance에 접근 하시면 됩니다.
        /// </summary>
        public static AggregationModel Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Shared memory에 string 값을 Write 하는 메소드 입니다.
        /// </summary>
        /// <param name="key">Share memory의 Key</param>
        /// <param name="value">Write 할 string값</param>
        /// <returns>Shared memory의 길이를 반환 합니다.</returns>
        public static long SetString(string key, string value)
        {
            long rv = 0;
            using (MemoryMapHelper helper = new MemoryMapHelper())
            {
                // The region is opened with exactly the encoded byte count of value, and that
                // count is returned, so a reader can pass it as the size to GetString.
                byte[] arrayByte = MemoryMapHelper.StringToByte(value);
                rv = arrayByte.Length;
                helper.OpenSharedMemory(key, rv);
                helper.WriteMemory(arrayByte);
            }

            return rv;
        }

        /// <summary>
        /// WPF Application의 명령의 인자를 분석 하여 Properties.Argument를 생성하여 반환 합니다.
        /// </summary>
        /// <param name="arguments">WPF Application의 명령의 인자</param> 
        /// <returns>Properties.Argument를 생성하여 반환 합니다.</returns>
        public InterfaceArgument ReadArgumentFromSharedMemory(StartupEventArgs arguments)
        {
            InterfaceArgument rv = null;

            // With fewer than six entries the method throws before any parsing, even when a -t
            // pair is present.
            if (arguments.Args.Length < MAX_PARAMS)
            {
                throw new ArgumentException("Arguments length is short.");
            }

            CallingTypeEnum callingType = CallingTypeEnum.INVALID;
            // Flags are looked for only at even indexes, and the following odd entry is taken as
            // the value; the first -t wins. The value is upper-cased before Enum.Parse, so a name
            // that is not a member of CallingTypeEnum makes Enum.Parse throw ArgumentException.
            for (int i = 0; i < arguments.Args.Length; i += 2)
            {
                if (arguments.Args[i] == "-t")
                {
                    callingType = (CallingTypeEnum)Enum.Parse(typeof(CallingTypeEnum), arguments.Args[i + 1].ToUpperInvariant());
                    break;
                }
            }

            // If there is no -t flag, callingType stays INVALID and the method returns null; an
            // explicit INVALID value gives the same result.
            if (callingType != CallingTypeEnum.INVALID)
            {
                CallingXMLArgument inData = null;
                CallingXMLArgument outResult = null;
                // A repeated -i or -r flag is overwritten by the later one, and a missing flag
                // leaves that argument null in the PropertiesArgument.
                for (int i = 0; i < arguments.Args.Length; i += 2)
                {
                    if (arguments.Args[i] == "-i")
                    {
                        inData = CreateCallingArgument(arguments, i + 1, CallingXMLArgumentType.InData);
                    }
                    else if (arguments.Args[i] == "-r")
                    {
                        outResult = CreateCallingArgument(arguments, i + 1, CallingXMLArgumentType.OutResult);
                    }
                }

                rv = new PropertiesArgument(callingType, inData, outResult);
            }

            return rv;
        }

        private  CallingXMLArgument CreateCallingArgument(StartupEventArgs e, int position, CallingXMLArgumentType CallingArgumentType)
        {
            // The value is name:size, so 'buf:256' gives the name 'buf' and the size 256. A value
            // without a colon fails at pair[1], and a further colon splits the name.
            string[] pair = e.Args[position].Split(':');
            string name = pair[0];
            long size = long.Parse(pair[1]);
            XElement arg = null;
            // Only input arguments are read here; an OutResult argument keeps a null XmlDocument
            // and is used only for its name and size.
            if(CallingXMLArgumentType.InData == CallingArgumentType)
            {
                arg = GetXML(name, size);
            }

            return new CallingXMLArgument(CallingArgumentType, name, arg, size);
        }

        /// <summary>
        /// Shared memory에서 string 값을 읽어 반환 합니다.
        /// </summary>
        public string GetString(string key, long size)
        {
            string rv = string.Empty;

            // Any failure while opening or reading is swallowed and returns an empty string, so
            // callers cannot tell an empty region from one that failed to open.
            try
            {
                using (MemoryMapHelper helper = new MemoryMapHelper())
                {
                    helper.OpenSharedMemory(key, size);
                    rv = helper.ReadString();
                }
            }
            catch (Exception)
            {
            }

            return rv;
        }

        private XElement GetXML(string key, long size)
        {
            // NUL characters are removed because XML does not allow them. An empty string from a
            // failed GetString makes XElement.Parse throw XmlException.
            XElement parseArg = XElement.Parse(GetString(key, size).Replace("\0", string.Empty));

            return parseArg;
        }

        private static readonly AggregationModel _Instance = new AggregationModel();
    }


    public class InterfaceArgument : EventArgs
    {
        private readonly CallingTypeEnum _ArgumentType;

        public InterfaceArgument(CallingTypeEnum argumentType)
        {
            _ArgumentType = argumentType;
        }

        public CallingTypeEnum ArgumentType { get { return _ArgumentType; } }
    }

    public class PropertiesArgument : InterfaceArgument
    {
        private readonly CallingXMLArgument _InDataArg;
        private readonly CallingXMLArgument _OutResultArg;

        /// <summary>
        /// This field stays null until SetPrinterInformation is called, and the Run methods read
        /// Queue from it, so it must be set before they run.
        /// </summary>
        private Microsoft.Samples.Printing.PrinterExtension.Types.IPrinterExtensionContext _ExtensionContext;

        public PropertiesArgument(CallingTypeEnum callingType, CallingXMLArgument inData, CallingXMLArgument outResult)
            : base(callingType)
        {
            _InDataArg = inData;
            _OutResultArg = outResult;
        }

        public void SetPrinterInformation(Microsoft.Samples.Printing.PrinterExtension.Types.IPrinterExtensionContext p)
        {
            _ExtensionContext = p;
        }

        public CallingXMLArgument InDataArg
        {
            get { return _InDataArg; }
        }

        public CallingXMLArgument OutResultArg
        {
            get { return _OutResultArg; }
        }

        public Microsoft.Samples.Printing.PrinterExtension.Types.IPrinterExtensionContext ExtensionContext
        {
            get { return _ExtensionContext; }
        }
    }

    /// <summary>
    /// CallingXMLArgument은 UCDE 모듈의 PropertiesArgument에서 사용하는 세부 구현 구조체 입니다.
    /// </summary>
    public class CallingXMLArgument
    {
        private readonly CallingXMLArgumentType _ArgumentType;
        private readonly string _Name;

        private long _Size;
        private XElement _XmlDocument;

        public CallingXMLArgument(CallingXMLArgumentType argumentType, string Name, XElement xmlData, long Size)
        {
            _ArgumentType = argumentType;
            // A null name throws ArgumentNullException. xmlData may be null, and then XmlDocument
            // stays null, as it does for result arguments.
            _Name = Name ?? throw new ArgumentNullException("Name");

            if (xmlData != null)
            {
                _XmlDocument = xmlData;
            }

            _Size = Size;
        }

        public CallingXMLArgumentType ArgumentType { get { return _ArgumentType; } }

        public string Name { get { return _Name; } }

        public long Size { get { return _Size; } set { _Size = value; } }

        public XElement XmlDocument { get { return _XmlDocument; } set { _XmlDocument = value; } }
    }

    /// <summary>
    /// UTF-8 conversions between strings and byte arrays; SetString does not use them and relies on
    /// MemoryMapHelper.StringToByte instead.
    /// </summary>
    public static class StringExtension
    {
        public static string ByteToString(this byte[] strByte)
        {
            return Encoding.UTF8.GetString(strByte);
        }

        public static byte[] StringToBytes(this string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
