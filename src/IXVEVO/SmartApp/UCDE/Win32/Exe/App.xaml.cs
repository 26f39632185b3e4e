/*
 * Creates one UCDEPrinterManager from the startup arguments when the application starts, keeps it
 * in a static field, and disposes it when the application exits.
 */
using System.Windows; 
using IXVEVO.SmartApp.UCDE.Win32.Exe.ExtLib.Concrete;

namespace IXVEVO.SmartApp.UCDE.Win32.Exe
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary> 
    public partial class App : System.Windows.Application
    {
        private static UCDEPrinterManager manager;
         
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if(manager == null)
            {
                manager = new UCDEPrinterManager(e);
            }            
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            manager.Dispose();
        }
         
    }
}
