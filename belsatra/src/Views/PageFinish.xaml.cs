/*
 * Code-behind for the page that shows the result of an install. ToEnd stores the information,
 * result and install type in the view model and then calls WsdErrStatus. Once the page has loaded,
 * the view model's UpdateEndInfor runs with this page.
 */
using belsatra.Models.Interfaces.Types;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using belsatra.Types;
using belsatra.ViewModels;
using belsatra.ViewModels.Common;

namespace belsatra.Views
{
    /// <summary>
    /// 完成安装的界面
    /// </summary>
    public partial class PageFinish : CommonStylesLib.BaseControls.TemplatedPage
    {
        private PageFinishModel finishModel = new PageFinishModel();
        /// <summary>
        /// 结束
        /// </summary>
        public PageFinish()
        {
            InitializeComponent();
            this.DataContext = finishModel;
            Loaded += PageFinish_Loaded;
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PageFinish_Loaded(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the update on the dispatcher, so it runs after the Loaded handler
            // returns rather than inside it.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=> { finishModel.UpdateEndInfor(this); }));           
        }
        /// <summary>
        /// 设置安装的结果
        /// </summary>
        /// <param name="_infor"></param>
        /// <param name="exit"></param>
        /// <param name="_installType"></param>
        public void ToEnd(InstallInformation? _infor, InstallResult exit, InstallType _installType)
        {
            // _infor may be null and is passed to the view model as given.
            finishModel.InstallType = _installType;
            finishModel.Result = exit;
            finishModel.Information = _infor;
            finishModel.WsdErrStatus();
        }

    }
}
