/*
 * Code-behind for a connection page whose view model starts with the USB install type; callers can
 * switch it through SetInstallType after construction.
 */
using belsatra.ViewModels;
using belsatra.Types;
namespace belsatra.Views
{

    /// <summary>
    /// 连接USB的界面
    /// 这个界面主要处理USB或者无线安装的方法
    /// </summary>
    public partial class PageUsbConnect : CommonStylesLib.BaseControls.TemplatedPage
    {
        private PageUsbConnectModel model = new PageUsbConnectModel();
        /// <summary>
        /// USB连接界面
        /// </summary>
        public PageUsbConnect()
        {
            InitializeComponent();
            this.DataContext = this.model;
            SetInstallType(InstallType.USB);
        }
        /// <summary>
        /// 安装的类型
        /// </summary>
        /// <param name="type"></param>
        public void SetInstallType(InstallType type = InstallType.USB)
        {
            model.InstallType = type;
        }
    }
}
