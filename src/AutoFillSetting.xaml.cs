/*
 * A WPF settings dialog for auto-fill on four sides: S buy, S sell, F buy and F sell. Each side
 * has a price strategy string, a withdraw interval and an auto-fill flag. On first activation the
 * twelve values are copied from GlobalInfo.Config into dependency properties that bind two-way by
 * default, and the XAML edits them. The default OK command copies the same twelve values back and
 * calls Config.Save before closing the window. The default Cancel command only closes, and if
 * GlobalInfo.Config is null neither loading nor saving happens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cubic.Wizard;

namespace FSArbitragingWindow
{
    using CRootGUI.Common.Helpers;
    using Cubic.GlobalInfo;

    /// <summary>
    /// Window, the OnFirstActived hook and the DefaultPropertyChangedCallback registered by every
    /// value property here are inherited through WindowBase.
    /// </summary>
    public class AutoFillSetting : WindowBase
    {
        /// <summary>
        /// 现货买入价格类型
        /// </summary>
        public static readonly DependencyProperty SBuyPriceStrategyInfoProperty = DependencyProperty.Register("SBuyPriceStrategyInfo", typeof(string),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// Strategy values are plain strings that pass between the dialog and Config unchanged.
        /// They stay null until OnFirstActived loads them.
        /// </summary>
        public string SBuyPriceStrategyInfo
        {
            get { return (string)GetValue(SBuyPriceStrategyInfoProperty); }
            set { SetValue(SBuyPriceStrategyInfoProperty, value); }
        }


        /// <summary>
        /// 现货卖出价格类型
        /// </summary>
        public static readonly DependencyProperty SSellPriceStrategyInfoProperty = DependencyProperty.Register("SSellPriceStrategyInfo", typeof(string),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public string SSellPriceStrategyInfo
        {
            get { return (string)GetValue(SSellPriceStrategyInfoProperty); }
            set { SetValue(SSellPriceStrategyInfoProperty, value); }
        }


        /// <summary>
        /// 期货买入价格属性
        /// </summary>
        public static readonly DependencyProperty FBuyPriceStrategyInfoProperty = DependencyProperty.Register("FBuyPriceStrategyInfo", typeof(string),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public string FBuyPriceStrategyInfo
        {
            get { return (string)GetValue(FBuyPriceStrategyInfoProperty); }
            set { SetValue(FBuyPriceStrategyInfoProperty, value); }
        }


        /// <summary>
        /// 期货卖出价格类型
        /// </summary>
        public static readonly DependencyProperty FSellPriceStrategyInfoProperty = DependencyProperty.Register("FSellPriceStrategyInfo", typeof(string),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public string FSellPriceStrategyInfo
        {
            get { return (string)GetValue(FSellPriceStrategyInfoProperty); }
            set { SetValue(FSellPriceStrategyInfoProperty, value); }
        }


        /// <summary>
        /// 现货买入时间间隔
        /// </summary>
        public static readonly DependencyProperty SBuyWithdrawIntervalProperty = DependencyProperty.Register("SBuyWithdrawInterval", typeof(int),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// The four intervals are ints that default to 0. SaveConfig stores whatever value the
        /// bound editor last wrote, without transforming it.
        /// </summary>
        public int SBuyWithdrawInterval
        {
            get { return (int)GetValue(SBuyWithdrawIntervalProperty); }
            set { SetValue(SBuyWithdrawIntervalProperty, value); }
        }


        /// <summary>
        /// 现货卖出时间间隔
        /// </summary>
        public static readonly DependencyProperty SSellWithdrawIntervalProperty = DependencyProperty.Register("SSellWithdrawInterval", typeof(int),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public int SSellWithdrawInterval
        {
            get { return (int)GetValue(SSellWithdrawIntervalProperty); }
            set { SetValue(SSellWithdrawIntervalProperty, value); }
        }


        /// <summary>
        /// 期货买入时间间隔
        /// </summary>
        public static readonly DependencyProperty FBuyWithdrawIntervalProperty = DependencyProperty.Register("FBuyWithdrawInterval", typeof(int),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public int FBuyWithdrawInterval
        {
            get { return (int)GetValue(FBuyWithdrawIntervalProperty); }
            set { SetValue(FBuyWithdrawIntervalProperty, value); }
        }


        /// <summary>
        /// 期货卖出时间间隔
        /// </summary>
        public static readonly DependencyProperty FSellWithdrawIntervalProperty = DependencyProperty.Register("FSellWithdrawInterval", typeof(int),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        public int FSellWithdrawInterval
        {
            get { return (int)GetValue(FSellWithdrawIntervalProperty); }
            set { SetValue(FSellWithdrawIntervalProperty, value); }
        }

        /// <summary>
        /// The four flags default to false. Each one maps to the Config flag with the same side
        /// prefix but without the Is prefix, for example IsSBuyAutoFill to SBuyAutoFill.
        /// </summary>
        public static readonly DependencyProperty IsSBuyAutoFillProperty = DependencyProperty.Register("IsSBuyAutoFill", typeof(bool),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// 现货买入自动填充
        /// </summary>
        public bool IsSBuyAutoFill
        {
            get { return (bool)GetValue(IsSBuyAutoFillProperty); }
            set { SetValue(IsSBuyAutoFillProperty, value); }
        }

        public static readonly DependencyProperty IsSSellAutoFillProperty = DependencyProperty.Register("IsSSellAutoFill", typeof(bool),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// 现货卖出自动填充
        /// </summary>
        public bool IsSSellAutoFill
        {
            get { return (bool)GetValue(IsSSellAutoFillProperty); }
            set { SetValue(IsSSellAutoFillProperty, value); }
        }


        public static readonly DependencyProperty IsFBuyAutoFillProperty = DependencyProperty.Register("IsFBuyAutoFill", typeof(bool),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// 期货买入自动填充
        /// </summary>
        public bool IsFBuyAutoFill
        {
            get { return (bool)GetValue(IsFBuyAutoFillProperty); }
            set { SetValue(IsFBuyAutoFillProperty, value); }
        }


        public static readonly DependencyProperty IsFSellAutoFillProperty = DependencyProperty.Register("IsFSellAutoFill", typeof(bool),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));

        /// <summary>
        /// 期货卖出自动填充
        /// </summary>
        public bool IsFSellAutoFill
        {
            get { return (bool)GetValue(IsFSellAutoFillProperty); }
            set { SetValue(IsFSellAutoFillProperty, value); }
        }


        /// <summary>
        /// Mode defaults to 1, not 0, and binds two-way like the rest. OnFirstActived and
        /// SaveConfig do not touch it, so its value comes only from the default or a binding.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(int),
            typeof(AutoFillSetting), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, DefaultPropertyChangedCallback));
        public int Mode
        {
            get { return (int)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public AutoFillSetting()
        {
            // Loads the dialog's XAML into this instance before the default commands are assigned.
            System.Windows.Application.LoadComponent(this, XamlHelper.GetRelativeUri("Components\\AutoFillSetting.xaml", UriKind.Relative));

            // The Default...Command getters build a fresh command on each read, so the constructor
            // stores one instance of each in the command properties. A binding can later replace
            // either one.
            this.OKButton = this.DefaultOKButtonCommand;
            this.CancelButton = this.DefaultCancelButtonCommand;
        }

        /// <summary>
        /// Values are read from Config on first activation rather than in the constructor. The base
        /// hook runs first.
        /// </summary>
        protected override void OnFirstActived()
        {
            base.OnFirstActived();

            // Without a Config the dialog shows the defaults: null strategies, intervals of 0 and
            // unchecked flags.
            if (GlobalInfo.Config != null)
            {
                // Setting the values through the dependency properties raises change
                // notifications, so the bound controls show the loaded values.
                this.SBuyPriceStrategyInfo = GlobalInfo.Config.SBuyPriceStrategy;
                this.SSellPriceStrategyInfo = GlobalInfo.Config.SSellPriceStrategy;
                this.FBuyPriceStrategyInfo = GlobalInfo.Config.FBuyPriceStrategy;
                this.FSellPriceStrategyInfo = GlobalInfo.Config.FSellPriceStrategy;

                this.SBuyWithdrawInterval = GlobalInfo.Config.SBuyWithdrawInterval;
                this.SSellWithdrawInterval = GlobalInfo.Config.SSellWithdrawInterval;
                this.FBuyWithdrawInterval = GlobalInfo.Config.FBuyWithdrawInterval;
                this.FSellWithdrawInterval = GlobalInfo.Config.FSellWithdrawInterval;

                this.IsSBuyAutoFill = GlobalInfo.Config.SBuyAutoFill;
                this.IsSSellAutoFill = GlobalInfo.Config.SSellAutoFill;
                this.IsFBuyAutoFill = GlobalInfo.Config.FBuyAutoFill;
                this.IsFSellAutoFill = GlobalInfo.Config.FSellAutoFill;
            }
        }

        /// <summary>
        /// Writes back the same twelve values that OnFirstActived reads, in the same grouping. A
        /// setting added to one method must also be added to the other, or it will not round-trip
        /// through the dialog.
        /// </summary>
        private void SaveConfig()
        {
            if (GlobalInfo.Config != null)
            {
                GlobalInfo.Config.SBuyPriceStrategy = this.SBuyPriceStrategyInfo;
                GlobalInfo.Config.SSellPriceStrategy = this.SSellPriceStrategyInfo;
                GlobalInfo.Config.FBuyPriceStrategy = this.FBuyPriceStrategyInfo;
                GlobalInfo.Config.FSellPriceStrategy = this.FSellPriceStrategyInfo;

                GlobalInfo.Config.SBuyWithdrawInterval = this.SBuyWithdrawInterval;
                GlobalInfo.Config.SSellWithdrawInterval = this.SSellWithdrawInterval;
                GlobalInfo.Config.FBuyWithdrawInterval = this.FBuyWithdrawInterval;
                GlobalInfo.Config.FSellWithdrawInterval = this.FSellWithdrawInterval;

                GlobalInfo.Config.SBuyAutoFill = this.IsSBuyAutoFill;
                GlobalInfo.Config.SSellAutoFill = this.IsSSellAutoFill;
                GlobalInfo.Config.FBuyAutoFill = this.IsFBuyAutoFill;
                GlobalInfo.Config.FSellAutoFill = this.IsFSellAutoFill;

                // Save runs only after all twelve values are assigned, so it persists a complete
                // set. When Config is null nothing is written and no error is raised, yet OK still
                // closes the window, so the edits are lost.
                GlobalInfo.Config.Save();
            }
        }

        /// <summary>
        /// No default value is given, so the property is null until the constructor assigns
        /// DefaultOKButtonCommand.
        /// </summary>
        public static readonly DependencyProperty OKButtonProperty = DependencyProperty.Register("OKButton", typeof(IControlCommand), typeof(AutoFillSetting), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));

        public IControlCommand OKButton
        {
            get { return (IControlCommand)GetValue(OKButtonProperty); }
            set { SetValue(OKButtonProperty, value); }
        }

        /// <summary>
        /// The command saves first and closes second. If SaveConfig throws, Close is never reached
        /// and the dialog stays open with the user's edits.
        /// </summary>
        public IControlCommand DefaultOKButtonCommand
        {
            get
            {
                string commandName = "DefaultOKButtonCommand";
                return new ControlCommand((cc) =>
                 {
                     this.SaveConfig();
                     this.Window.Close();
                 }, null, false, commandName);
            }
        }


        /// <summary>
        /// Like OKButton, this property is null until the constructor assigns
        /// DefaultCancelButtonCommand.
        /// </summary>
        public static readonly DependencyProperty CancelButtonProperty = DependencyProperty.Register("CancelButton", typeof(IControlCommand), typeof(AutoFillSetting), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));


        public IControlCommand CancelButton
        {
            get { return (IControlCommand)GetValue(CancelButtonProperty); }
            set { SetValue(CancelButtonProperty, value); }
        }

        /// <summary>
        /// Cancel skips SaveConfig, so this dialog leaves Config untouched. Values changed in the
        /// bound controls are dropped when the window closes.
        /// </summary>
        public IControlCommand DefaultCancelButtonCommand
        {
            get
            {
                string commandName = "CancelButton";
                return new ControlCommand((cc) =>
                {
                    // Closing is the only action, so nothing the user edited reaches Config or
                    // disk.
                    this.Window.Close();
                }, null, false, commandName);
            }
        }
    }
}
