/*
 * Maps a requested calling type to a newly built command object that carries out one operation on
 * a printer queue. Each listed enumeration value gets a fresh instance on every call, so commands
 * share no state between runs. Any value without a case yields null. The printer manager calls Run
 * through a null-conditional call, so an unmapped type does nothing and writes no result.
 */
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete.Functions;
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete
{
    class UCDEFunctionCreateFactory : UCDECreateFactory
    {
        public override IUCDEFunction CreateUCDEFunction(CallingTypeEnum functionType)
        {
            // Remains null when no case matches, which is how an unsupported calling type is
            // reported to the caller.
            IUCDEFunction ucdeFunction = null;
            switch (functionType)
            {
                case CallingTypeEnum.GETUPB:
                    ucdeFunction = new UCDEGetUPB();
                    break;
                case CallingTypeEnum.SETUPB:
                    ucdeFunction = new UCDESetUPB();
                    break;
                case CallingTypeEnum.SETUSERSETTINGS:
                    ucdeFunction = new UCDESetUserSettings();
                    break;
                case CallingTypeEnum.GETQPB:
                    ucdeFunction = new UCDEGetQPB();
                    break;
                case CallingTypeEnum.GETUSERSETTINGS:
                    ucdeFunction = new UCDEGetUserSettings();
                    break;
                case CallingTypeEnum.GETUPBTOFILE:
                    ucdeFunction = new UCDEGetUPBToFile();
                    break;
                case CallingTypeEnum.SETUPBWITHFILE:
                    ucdeFunction = new UCDESetUPBWithFile();
                    break;
                case CallingTypeEnum.SETQUEUESETTINGS:
                    ucdeFunction = new UCDESetQueueSettings();
                    break;
                case CallingTypeEnum.GETDRIVERINFO:
                    ucdeFunction = new UCDEGetDriverInfo();
                    break;
                case CallingTypeEnum.GETDPBTOFILE:
                    ucdeFunction = new UCDEGetDPBToFile();
                    break;
                case CallingTypeEnum.SETDESTDEVICEINFO:
                    ucdeFunction = new UCDESetDestDeviceInfo();
                    break;
                case CallingTypeEnum.GETGLOBALPC:
                    ucdeFunction = new UCDEGetGlobalPC();
                    break;
                default:
                    break;
            }
            return ucdeFunction;
        }
    }
}
