/*
 * Waits for a USB device by hooking the hosting window's message loop and keeping the model's
 * DevicesPaths list in step with plug and unplug messages. On Loaded it clears the list, gives the
 * model a new InstallInformation, hooks WndProc into the page's HwndSource, registers
 * notifications on a background thread with that handle, and calls ToSearchUsb. WndProc changes
 * the list only while it holds the model's CanEditInstallInformation mutex. On Unloaded the hook
 * is removed through the stored handle, and notifications are unregistered on another thread.
 */
using CommonStylesLib.BaseControls;
using belsatra.ViewModels.Common;
using CommonStylesLib.CustomControls;
using CsharpLog;
using belsatra.Models.Interfaces.Types;
using belsatra.ViewModels;
using belsatra.Views.CustomWindows;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace belsatra.Views
{
    /// <summary>
    /// PageWaitUsbConnect.xaml 的交互逻辑
    /// </summary>
    public partial class PageWaitUsbConnect : TemplatedPage
    {
        /// <summary>
        /// 进度遮封，便于其他窗体调用
        /// </summary>
        private ConnectingUSBUserCtrl mask = new ConnectingUSBUserCtrl();

        /// <summary>
        /// 界面级绑定数据
        /// </summary>
        private PageWaitUsbConnectModel model;

        /// <summary>
        /// 模拟消息接收，需要设备在线后需手动获取当前所有连接的设备
        /// </summary>
        private IntPtr frmMain = IntPtr.Zero;

        public ConnectingUSBUserCtrl Maskx
        {
            get { return mask; }
            set { mask = value; }
        }
        public PageWaitUsbConnect()
        {
            InitializeComponent();

            model = new PageWaitUsbConnectModel();
            this.DataContext = model;
            this.Loaded += PageUsbConnectTips_Loaded;
            this.Unloaded += PageUsbConnectTips_Unloaded;

            // The primary button's command runs ExecuteNext, which forwards to the model's
            // NextCommand only while NextStep_BtnIsEnabled is true.
            PrimaryButtonCommandE = new DelegateCommand() { ExecuteAction = new Action<object>(ExecuteNext) };
        }
        /// <summary>
        /// This is the message number that WndProc handles; because it is public and static, a
        /// change to it affects every instance of the page.
        /// </summary>
        public static uint MsgId = 0x800;

        /// <summary>
        /// 页面关闭后，卸载掉USB消息捕获
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageUsbConnectTips_Unloaded(object sender, RoutedEventArgs e)
        {
            // The hook added on Loaded is taken off, so a later Loaded does not add a second one.
            HwndSource.FromHwnd(frmMain)?.RemoveHook(new HwndSourceHook(WndProc));
            // Unregistering runs on its own thread, with the model passed as the start argument; a
            // null argument makes the thread return at once.
            Thread thread_UnRegUsbNotify = new Thread(new ParameterizedThreadStart((o) =>
            {
                if (o == null) return;
                PageWaitUsbConnectModel _model = o as PageWaitUsbConnectModel;
                _model.UnRegUsbNotify();
            }));
            thread_UnRegUsbNotify.Start(model);
        }
        /// <summary>
        /// 页面载入后，加载USB设备检测，及载入后的相关信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageUsbConnectTips_Loaded(object sender, RoutedEventArgs e)
        {
            model.DevicesPaths.Clear();

            //新的安装信息
            model.InstallInformation = new InstallInformation();

            //检测设备插入的相关信息
            HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
            // The handle is stored so that Unloaded can look up the same HwndSource and remove the
            // hook.
            frmMain = source.Handle;
            source.AddHook(new HwndSourceHook(WndProc));

            Thread thread_RegUsbNotify = new Thread(new ThreadStart(() =>
            {
                model.RegUsbNotify(frmMain);
            }));
            thread_RegUsbNotify.Start();

            model.ToSearchUsb(this);
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Other messages pass through untouched, and so does this one if the mutex is not
            // acquired within 500 ms; handled is never set.
            if (msg == MsgId && model.CanEditInstallInformation.WaitOne(500))
            {
                int value = lParam.ToInt32();
                // The low 16 bits of lParam hold the string length in characters, and the bits
                // above hold the state; for 0x0001002A the length is 42 and the state is 1, which
                // means a plug-in.
                int instanceID_length = value & 0xFFFF;
                int state = value >> 16;
                // wParam points to a UTF-16 instance ID of exactly that many characters.
                var path = System.Runtime.InteropServices.Marshal.PtrToStringUni(wParam, instanceID_length);
                if (state == 1)
                {
                    HLog.Info($"Plug in:{ belsatra.Models.Core.SystemInfoCore.GetTickCount64()} instance_id:{path}");
                    model.DevicesPaths.Add(path);
                }
                else if (state == 0)
                {
                    HLog.Info($"UnPlug:{ belsatra.Models.Core.SystemInfoCore.GetTickCount64()} instance_id:{path}");
                    // Remove does nothing if the path is absent; any state other than 0 or 1
                    // leaves the list unchanged, but the mutex is still released.
                    model.DevicesPaths.Remove(path);
                }
                model.CanEditInstallInformation.ReleaseMutex();
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// 设置当前的安装类型
        /// </summary>
        /// <param name="type"></param>
        public void SetInstallType(Types.InstallType type = Types.InstallType.USB)
        {
            model.InstallType = type;
        }
        /// <summary>
        /// 下一步操作
        /// Next
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteNext(object o)
        {
            if (!model.NextStep_BtnIsEnabled) return;
            model.NextCommand.Execute(null);
        }
    }
}
