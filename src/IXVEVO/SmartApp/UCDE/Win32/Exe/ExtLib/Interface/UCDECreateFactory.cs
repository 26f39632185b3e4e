/*
 * Base for factories that build a command for a calling type.
 */
namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    abstract class UCDECreateFactory
    {
        public abstract IUCDEFunction CreateUCDEFunction(CallingTypeEnum functionType);
    }
}
