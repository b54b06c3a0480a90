/*
 * A WPF control that lets the user pick a .wav file and preview it. The XAML is loaded into the
 * instance at construction, and two command properties are filled with default commands. The
 * select command writes the chosen file into AudioPath. The listen command reads AudioPath at the
 * moment it runs and plays it through SoundPlayer. IsAudioEnabled, AudioName and AudioPath are
 * dependency properties that bind two-way by default, so whatever the XAML binds to them receives
 * the user's choice.
 */
using System;
using System.IO;
using System.Media;
using System.Windows;
using Cubic.Wizard;
using System.Windows.Controls;

namespace FSArbitragingWindow
{
    using CRootGUI.Common.Helpers;
    using Cubic.GlobalInfo;

    public class AudioSettingComponent : WindowBase
    {
        /// <summary>
        /// Defaults to false. BindsTwoWayByDefault means a binding on this property pushes changes
        /// back to its source without the XAML having to ask for Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsAudioEnabledProperty = DependencyProperty.Register("IsAudioEnabled", typeof(bool),
            typeof(AudioSettingComponent), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public bool IsAudioEnabled { 
            get { return (bool)GetValue(IsAudioEnabledProperty); } 
            set { SetValue(IsAudioEnabledProperty, value); } 
        }


        /// <summary>
        /// Starts as null and, like the other two properties, reports changes through the inherited
        /// DefaultPropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty AudioNameProperty = DependencyProperty.Register("AudioName", typeof(string),
            typeof(AudioSettingComponent), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public string AudioName
        {
            get { return (string)GetValue(AudioNameProperty); }
            set { SetValue(AudioNameProperty, value); }
        }


        /// <summary>
        /// Holds the full path returned by the file dialog. It is null until a file is chosen or a
        /// binding supplies one.
        /// </summary>
        public static readonly DependencyProperty AudioPathProperty = DependencyProperty.Register("AudioPath", typeof(string),
            typeof(AudioSettingComponent), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public string AudioPath
        {
            get { return (string)GetValue(AudioPathProperty); }
            set { SetValue(AudioPathProperty, value); }
        }




        public AudioSettingComponent()
        {
            // Loads the component's XAML into this instance before the command properties below
            // are assigned.
            System.Windows.Application.LoadComponent(this, XamlHelper.GetRelativeUri("Components\\AudioSettingComponent.xaml", UriKind.Relative));

            // Each read of a Default...Command getter builds a new command, so one instance of
            // each is captured here. A binding or caller can later replace either property with
            // its own command.
            this.SelectAudio = this.DefaultSelectAudioCommand;
            this.ListenAudio = this.DefaultListenAudioCommand;
        }

        /// <summary>
        /// No default value is given, so the property is null until the constructor assigns
        /// DefaultSelectAudioCommand.
        /// </summary>
        public static readonly DependencyProperty SelectAudioProperty = DependencyProperty.Register("SelectAudio", typeof(IControlCommand), typeof(AudioSettingComponent), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));

        public IControlCommand SelectAudio
        {
            get { return (IControlCommand)GetValue(SelectAudioProperty); }
            set { SetValue(SelectAudioProperty, value); }
        }

        /// <summary>
        /// The lambda captures this control, so running the command updates this instance's
        /// AudioPath.
        /// </summary>
        public IControlCommand DefaultSelectAudioCommand
        {
            get
            {
                string commandName = "DefaultSelectAudioCommand";
                return new ControlCommand((cc) =>
                {
                    var oDlg = new Microsoft.Win32.OpenFileDialog();
                    // The dialog opens in the Sound folder under GlobalContext.ExecutionPath.
                    // GetFullPath makes the combined path absolute, so an ExecutionPath of C:\App
                    // gives C:\App\Sound.
                    oDlg.InitialDirectory = Path.GetFullPath(Path.Combine(GlobalContext.ExecutionPath, "Sound"));
                    oDlg.DefaultExt = ".wav";
                    oDlg.Filter = "声音文件 (.wav)|*.wav";

                    var oRes = oDlg.ShowDialog();
                    // ShowDialog returns a nullable bool, and only a true result changes
                    // AudioPath. Cancelling the dialog leaves the previous path in place.
                    if (oRes != null && oRes.Value)
                    {
                        this.AudioPath = oDlg.FileName;
                    }
                }, null, false, commandName);
            }
        }

        public static readonly DependencyProperty ListenAudioProperty = DependencyProperty.Register("ListenAudio", typeof(IControlCommand), typeof(AudioSettingComponent), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));
        public IControlCommand ListenAudio
        {
            get { return (IControlCommand)GetValue(ListenAudioProperty); }
            set { SetValue(ListenAudioProperty, value); }
        }


        public IControlCommand DefaultListenAudioCommand
        {
            get
            {
                string commandName = "DefaultListenAudioCommand";
                return new ControlCommand((cc) =>
                                              {
                                                  // With a null, empty or whitespace path there is
                                                  // nothing to play, so the command returns without
                                                  // logging anything.
                                                  if (string.IsNullOrWhiteSpace(this.AudioPath))
                                                  {
                                                      return;
                                                  }

                                                  //播放声音，  
                                                  using (var sp = new SoundPlayer(this.AudioPath))
                                                  {
                                                      // Play loads the file if it is not yet loaded, so a
                                                      // missing file or one that is not a valid wave file
                                                      // throws here. The exception is logged and the
                                                      // command returns normally instead of passing the
                                                      // error to the UI.
                                                      try
                                                      {
                                                          sp.Play();
                                                      }
                                                      catch (Exception oException)
                                                      {
                                                          GlobalInfo.PlatformProxy.LogErrMsg(oException);
                                                      }

                                                  }

                                              }, null, false, commandName);
            }
        }
    }
}
