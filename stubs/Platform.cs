// Stand-in for the trading client platform's plug-in interface (ClientPlatformInterfaceBase).
// The real platform is not available; this holds only what the plug-in calls.
using System;
using System.Windows;

namespace ClientPlatformInterfaceBase
{
    /// <summary>
    /// What the platform hands a plug-in at its start: its log and its main window.
    /// </summary>
    public interface IPlatformProxy
    {
        Window MainWindow { get; }

        void LogErrMsg(Exception exception);

        void LogErrMsg(Exception exception, string format, params object[] args);
    }

    /// <summary>
    /// The interface through which the platform starts a plug-in.
    /// </summary>
    public interface IPlugin
    {
        void Start(IPlatformProxy proxy);
    }
}
