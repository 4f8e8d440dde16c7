/*
 * Code-behind for the install progress page. SetInfor passes the install information and type into
 * the view model, and the Loaded handler then registers a close confirmation and starts the view
 * model's to_install with this page. The back button forwards to the view model's BackCommand.
 * Confirming the close dialog runs to_endInstall on a worker task.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using belsatra.ViewModels;
using belsatra.ViewModels.Common;
using belsatra.Types;
using belsatra.Models.Interfaces.Types;
using belsatra.Views.Common;

namespace belsatra.Views
{
    /// <summary>
    /// PageAddPrinterProcess.xaml 的交互逻辑
    /// 安装进度处理
    /// </summary>
    public partial class PageAddPrinterProcess : CommonStylesLib.BaseControls.TemplatedPage
    {
        /// <summary>
        /// 安装进度视口模型
        /// </summary>
        PageAddPrinterProcessModel printerProcessModel = new PageAddPrinterProcessModel();
        /// <summary>
        /// 无线安装
        /// </summary>
        public PageAddPrinterProcess()
        {
            InitializeComponent();
            this.DataContext = this.printerProcessModel;
            Loaded += PageAddPrinterProcess_Loaded;
            BackCommandE = new DelegateCommand
            {
                ExecuteAction = new Action<object>(o =>
                {
                    printerProcessModel.BackCommand.Execute(null);
                })
            };
        }
        /// <summary>
        /// 关闭自定义安装
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PageAddPrinterProcess_Loaded(object sender, RoutedEventArgs e)
        {
            var closeCommand = new DelegateCommand
            {
                ExecuteAction = new Action<object>(o =>
                {
                    // Started as a separate Task, so the UI thread that runs the confirm command
                    // does not wait for to_endInstall.
                    new System.Threading.Tasks.Task(new System.Action(() =>
                    {
                        printerProcessModel.to_endInstall();
                    })).Start();

                })
            };
            PageGlobalFun.AddTaskCloseConfirm(this, closeCommand, "D_MsgTitle", "PAPP2_Msg_Back", "Button_Ok5", "Button_Cancel");
            printerProcessModel.to_install(this);
        }
        /// <summary>
        /// 设置安装的信息
        /// </summary>
        /// <param name="information"></param>
        /// <param name="installType"></param>
        public void SetInfor(InstallInformation information,InstallType installType)
        {
            // Set these before the page loads, because the Loaded handler starts to_install at
            // that point.
            printerProcessModel.InstallType = installType;
            printerProcessModel.Information = information;
        }
    }
}
