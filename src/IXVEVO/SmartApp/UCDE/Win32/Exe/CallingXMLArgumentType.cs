namespace IXVEVO.SmartApp.UCDE.Win32.Exe
{
    /// <summary>
    /// The shared memory that a CallingXMLArgument names: the request (-i) or the result (-r).
    /// </summary>
    public enum CallingXMLArgumentType
    {
        InData,
        OutResult
    }
}
