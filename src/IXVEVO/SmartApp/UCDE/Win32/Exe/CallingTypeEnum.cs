namespace IXVEVO.SmartApp.UCDE.Win32.Exe
{
    /// <summary>
    /// The function that -t names; the names are in capitals, since -t is parsed with ToUpperInvariant().
    /// </summary>
    public enum CallingTypeEnum
    {
        INVALID,
        GETUPB,
        SETUPB,
        SETUSERSETTINGS,
        GETQPB,
        GETUSERSETTINGS,
        GETUPBTOFILE,
        SETUPBWITHFILE,
        SETQUEUESETTINGS,
        GETDRIVERINFO,
        GETDPBTOFILE,
        SETDESTDEVICEINFO,
        GETGLOBALPC
    }
}
