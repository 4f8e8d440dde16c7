/*
 * Code-behind for a diagnosis progress page. Its view model is built with a reference to this page
 * and bound as the DataContext. SetInfor passes a set of install records, the install type and a
 * USB model string to the view model. The Loaded handler registers an exit confirmation and starts
 * to_Diag. Confirming the exit runs to_endInstall on a worker task, while the back button forwards
 * to the view model's BackCommand.
 */
using System;
using System.Collections.Generic;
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
    /// PageDiagPrinterProcess.xaml 的交互逻辑
    /// </summary>
    public partial class PageDiagPrinterProcess : CommonStylesLib.BaseControls.TemplatedPage
    {
        /// <summary>
        /// USB安装的视口模型
        /// </summary>
        PageDiagPrinterProcessModel printerProcessModel;
        /// <summary>
        /// USB安装模型
        /// </summary>
        public PageDiagPrinterProcess()
        {
            InitializeComponent();
            // Created in the constructor rather than in a field initializer, because a field
            // initializer cannot pass this page instance.
            printerProcessModel = new PageDiagPrinterProcessModel(this);
            this.DataContext = this.printerProcessModel;
            Loaded += PageDiagPrinterProcess_Loaded;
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
        void PageDiagPrinterProcess_Loaded(object sender, RoutedEventArgs e)
        {
            
            var closeCommand = new DelegateCommand
            {
                ExecuteAction = new Action<object>(o =>
                {
                    // Runs on a separate Task so the dispatcher thread handling the confirm
                    // command is not held by to_endInstall.
                    new System.Threading.Tasks.Task(new System.Action(() =>
                    {
                        printerProcessModel.to_endInstall();
                    })).Start();
                })
            };
            PageGlobalFun.AddTaskCloseConfirm(this, closeCommand, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
            printerProcessModel.to_Diag();
        }
        /// <summary>
        /// USB过程设置参数
        /// </summary>
        /// <param name="information"></param>
        /// <param name="installType"></param>
        public void SetInfor(HashSet<InstallInformation> information, InstallType installType, string type)
        {
            // Set these before the page loads, because the Loaded handler starts to_Diag at that
            // point.
            printerProcessModel.InstallType = installType;
            printerProcessModel.Informations = information;
            printerProcessModel.USBModel = type;
        }
    }
}
