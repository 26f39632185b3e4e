namespace IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Interface
{
    /// <summary>
    /// One UCDE function: reads its request from the argument and writes its RESULT to the shared memory.
    /// </summary>
    interface IUCDEFunction
    {
        void Run(InterfaceArgument argument);
    }
}
