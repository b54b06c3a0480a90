using System.Windows;
using ClientPlatformInterfaceBase;
using Protocol;

namespace FSArbitragingWindow
{
    /// <summary>
    /// Plug-in wide state set at the start: the platform proxy and the loaded config. Holds no
    /// field of a WPF type.
    /// </summary>
    public static class GlobalInfo
    {
        public static ArbitragingConfig Config { get; set; }

        public static IPlatformProxy PlatformProxy { get; set; }

        /// <summary>
        /// The platform's main window, owner of the plug-in's dialogs.
        /// </summary>
        public static Window MainWindowInstance
        {
            get { return PlatformProxy == null ? null : PlatformProxy.MainWindow; }
        }

        /// <summary>
        /// A numeric message field as double; a missing field is 0.
        /// </summary>
        public static double TransformToDouble(DoubleField field)
        {
            return (double)field;
        }
    }
}
