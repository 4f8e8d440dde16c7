/*
 * Backs the diagnosis-type choice page. DiaType holds the chosen type, starting at "302C_1011",
 * and Next opens the wait-for-USB-disconnect page with it. When MainBridge.RussianVersion is set,
 * that starting value is replaced by "302C_1013". isEnable and isVisable are opposite flags taken
 * from the same setting.
 */
using BigDataLibrary;
using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Models;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using System;
using System.Windows.Controls;

namespace belsatra.ViewModels
{
    public class PagePrinterDiagSelViewModel : ViewModelBase
    {
        public PagePrinterDiagSelViewModel() : base()
        {
            NextCommand = new DelegateCommand();
            NextCommand.ExecuteAction = this.Next;
        }
        private string diaType = "302C_1011";
        public string DiaType
        {
            get => diaType;
            set
            {
                // Raises a notification only when the value actually changes.
                if (diaType != value)
                {
                    diaType = value;
                    RaisePropertyChanged("DiaType");
                }
            }
        }

        public bool isEnable
        {
            get
            {
                return !MainBridge.RussianVersion;
            }
        }

        public bool isVisable
        {
            get
            {
                return MainBridge.RussianVersion;
            }
        }
        /// <summary>
        /// Clears the frame instead of navigating back.
        /// </summary>
        public override void Back(object parameter)
        {
            MainBridge.Seccondframe.Content = null;
        }

        public async void Next(Object parameter)
        {
            HLog.Info("diag Type:" + diaType);
            string sDiagType = diaType;
            // Only "302C_1011" is replaced; any other type passes through unchanged, and DiaType
            // itself is left as it was.
            if (MainBridge.RussianVersion)
            {
                if (diaType == "302C_1011")
                {
                    sDiagType = "302C_1013";
                }
            }
            var page = new PageWaitUsbDisConnect(sDiagType);
            MainBridge.Seccondframe.Content = page;
            // Records the install type after navigating, so the page change does not wait for the
            // event call.
            await BigDataProvider.BigDataInstance.RecordEvent("AddPrinter:"+ _installType);
        }

        public override void Exit(Object parameter)
        {
            var dialogWindow = new PromptWindow();
            PopupWindowGlobal.SetDataContent(dialogWindow, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
            bool? ret = dialogWindow.ShowDialog();
            if (ret == true)
            {
                MainBridge.Seccondframe.Content = null;
            }
        }

    }
}
