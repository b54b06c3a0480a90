/*
 * Works as a one-way WPF value converter that XAML can also create as a markup extension. It turns
 * a bound value into the display name of a global constant, looked up by GlobalConstName together
 * with the value's string form. ProvideValue returns a configured copy, Convert performs the
 * lookup, and ConvertBack is not supported.
 */
using System;
using CRootGUI.Common.Converters;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using Cubic.GlobalInfo;


namespace FSArbitragingWindow
{
    [ValueConversion(typeof(String), typeof(String))]
    public class GlobalConstConverter : MarkupExtension, IValueConverter, IConvertGroupItem
    {
        /// <summary>
        /// Each call returns a new instance copying these settings, with a null FromType or
        /// TargetType defaulted to string.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {

            // 重新构造一个对象
            return new GlobalConstConverter()
            {
                FromType = this.FromType ?? typeof(string),
                TargetType = this.TargetType ?? typeof(string),
                Parameter = this.Parameter,
                GlobalConstName = this.GlobalConstName,
            };
        }

   
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty when the value is null, GlobalConstName is blank, or no matching
            // constant exists.
            string result = string.Empty;

            if (value != null && !string.IsNullOrWhiteSpace(GlobalConstName))
            {
                // 找到对应的全局常量
                GlobalConst gc = GlobalConst.GetGlobalConst(GlobalConstName, value.ToString());
                // Casting to object makes this a plain reference null check that skips any
                // overloaded == on GlobalConst.
                if ((object)gc != null)
                {
                    result = gc.DisplayName;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any two-way binding that writes back through this converter throws here.
            throw new NotImplementedException();
        }

        #endregion

        #region IConvertGroupItem Members

        public object Parameter
        {
            get;
            set;
        }


        public Type FromType
        {
            get;
            set;
        }

        public Type TargetType
        {
            get;
            set;
        }

        /// <summary>
        /// When this is null or whitespace, Convert skips the lookup and returns an empty string.
        /// </summary>
        public string GlobalConstName
        {
            get;
            set;
        }
        #endregion
    }
}
