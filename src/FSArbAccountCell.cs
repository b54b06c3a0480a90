/*
 * A content control that shows one of three data templates depending on its Status:
 * NormalTemplate, AddTemplate or UpdateTemplate. The constructor binds ContentTemplate to
 * NormalTemplate, and each Status change replaces that binding with one to the template for the
 * new mode. Setting Status is therefore enough to switch the view.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace FSArbitragingWindow
{
    public class FSArbAccountCell : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// 正常展示状态
        /// </summary>
        public DataTemplate NormalTemplate
        {
            get { return (DataTemplate)GetValue(NormalTemplateProperty); }
            set { SetValue(NormalTemplateProperty, value); }
        }
        public static readonly DependencyProperty NormalTemplateProperty =
            DependencyProperty.Register("NormalTemplate", typeof(DataTemplate), typeof(FSArbAccountCell), new UIPropertyMetadata(null));


        /// <summary>
        /// 新增状态
        /// </summary>
        public DataTemplate AddTemplate
        {
            get { return (DataTemplate)GetValue(AddTemplateProperty); }
            set { SetValue(AddTemplateProperty, value); }
        }
        public static readonly DependencyProperty AddTemplateProperty =
            DependencyProperty.Register("AddTemplate", typeof(DataTemplate), typeof(FSArbAccountCell), new UIPropertyMetadata(null));
        
       
        /// <summary>
        /// 编辑状态
        /// </summary>
        public DataTemplate UpdateTemplate
        {
            get { return (DataTemplate)GetValue(UpdateTemplateProperty); }
            set { SetValue(UpdateTemplateProperty, value); }
        }
        public static readonly DependencyProperty UpdateTemplateProperty =
            DependencyProperty.Register("UpdateTemplate", typeof(DataTemplate), typeof(FSArbAccountCell), new UIPropertyMetadata(null));


        /// <summary>
        /// 改状态值时自动切换模板
        /// </summary>
        public OperateMode Status
        {
            get { return (OperateMode)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        /// <summary>
        /// The callback runs only when Status actually changes. Because the default is Normal, the
        /// initial display depends on the constructor's binding, not on this callback.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(OperateMode), typeof(FSArbAccountCell),
            new FrameworkPropertyMetadata(OperateMode.Normal, (o, e) =>
            {
                FSArbAccountCell acCell = o as FSArbAccountCell;
                if (acCell != null)
                {
                    OperateMode status = (OperateMode)e.NewValue;
                    // A OneWay binding to the cell is used instead of assigning the template
                    // directly, so later replacing the selected template property also updates
                    // what is shown.
                    var binding = new Binding();
                    binding.Source = acCell;
                    binding.Mode = BindingMode.OneWay;
                    // Add and Update choose their own templates; any other value, Normal included,
                    // falls back to NormalTemplate.
                    if (status == OperateMode.Add)
                    {
                        binding.Path = new PropertyPath("AddTemplate");
                        acCell.SetBinding(ContentControl.ContentTemplateProperty, binding);
                    }
                    else if (status == OperateMode.Update)
                    {
                        binding.Path = new PropertyPath("UpdateTemplate");
                        acCell.SetBinding(ContentControl.ContentTemplateProperty, binding);
                    }
                    else
                    {
                        binding.Path = new PropertyPath("NormalTemplate");
                        acCell.SetBinding(ContentControl.ContentTemplateProperty, binding);
                    }
                }
            }));


        public FSArbAccountCell()
        {
            var binding = new Binding("NormalTemplate");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            this.SetBinding(ContentControl.ContentTemplateProperty, binding);
            // Turning Focusable off keeps the cell itself from taking keyboard focus; elements
            // inside its template can still be focused.
            Focusable = false;
        }
    }
}
