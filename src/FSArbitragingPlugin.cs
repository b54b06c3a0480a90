using System.IO;
using ClientPlatformInterfaceBase;
using CRootGUI.Common.Utils;
using Cubic.GlobalInfo;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The class the platform starts: it hands the plug-in its proxy, loads the config and opens
    /// the main window.
    /// </summary>
    public class FSArbitragingPlugin : IPlugin
    {
        public void Start(IPlatformProxy proxy)
        {
            GlobalInfo.PlatformProxy = proxy;
            // Properties missing from the file keep their [DefaultValue].
            GlobalInfo.Config = AppConfigRoot.Load<ArbitragingConfig>(Path.Combine(GlobalContext.ExecutionPath, "Config", "FSArbitragingWindow.xml"));
            new ArbitragingMainWindow().Show(GlobalInfo.MainWindowInstance, "期现套利");
        }
    }
}
