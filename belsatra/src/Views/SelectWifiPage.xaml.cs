/*
 * Code-behind for choosing a Wi-Fi network and entering its password for a named printer. On
 * Loaded it finds the password box's template parts, loads the WLAN list, and hooks the host
 * window's Closing and the combo box's SelectionChanged, which Unloaded unhooks. The combo box
 * switches between an SSID list and free text input, showing SSID_HINTTEXT in gray when empty and
 * unfocused. Closing the window is cancelled first and only allowed through a confirmation
 * dialog's callback.
 */
namespace belsatra.Views
{
    /// <summary>
    /// SelectWifiPage.xaml 的交互逻辑
    /// </summary>
    using CommonStylesLib.BaseControls;
    using CommonStylesLib.Common;
    using CommonStylesLib.MsgWindows;
    using belsatra.Models;
    using belsatra.ViewModels;
    using System.Windows.Controls.Primitives;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class SelectWifiPage : TemplatedPage
    {
        SelectWifiPageViewModel wifiPageViewModel;
        #region PasswordBox 密码 显示，隐藏情况

        private Window hostWinow = null;
        private TextBox PasswordShower;
        private ToggleButton ToggleEye;
        #endregion
        public SelectWifiPage(string printerName)
        {
            InitializeComponent();
            Loaded += Panel_Loaded;
            Unloaded += Panel_UnLoaded;

            wifiPageViewModel = new SelectWifiPageViewModel(printerName);
            DataContext = wifiPageViewModel;
        }
        /// <summary>
        /// 取消按钮事件，点击，清空文本框内容，四个状态转替程序
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // Closing the drop-down and making the box editable with no text switches it to manual
            // SSID entry; the empty text lets combox_LostFocus put the hint back later.
            combox.IsDropDownOpen = false;
            combox.IsEditable = true;

            combox.Text = "";


        }
        private void toggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Going back to list mode resets the gray hint colour to black.
            combox.IsEditable = false;
            combox.Foreground = new SolidColorBrush(Colors.Black);

        }
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            wifiPageViewModel.NextStep_BtnIsEnabled = false;

            // Template parts exist only once the visual tree is built, so the lookup happens on
            // Loaded, not in the constructor; if a part is missing its field is not assigned.
            var passwordShowers = this.GetChildObjects<TextBox>(passwordBox, "PART_PasswordShower");
            if (passwordShowers.Count > 0)
            {
                PasswordShower = passwordShowers[0];
                PasswordShower.TextChanged += PasswordShower_TextChanged;
            }


            var toggleEyes = this.GetChildObjects<ToggleButton>(passwordBox, "PART_ToggleEye");
            if (toggleEyes.Count > 0)
            {
                ToggleEye = toggleEyes[0];
            }

            wifiPageViewModel._GetWLANList(false);
            hostWinow = Window.GetWindow(this);
            hostWinow.Closing += hostWinow_Closing;
            combox.SelectionChanged += wifiPageViewModel.combox_Selected;
            // With no SSIDs found, this chain leaves the box editable and showing the gray hint:
            // Button_Click empties the text, then combox_LostFocus sees it empty and writes
            // SSID_HINTTEXT.
            if (wifiPageViewModel.ssidlist.Count == 0)
            {
                //界面状态变化，关闭按钮状态,数据源界面
                Button_Click(sender, e);
                combox_LostFocus(sender, e);
            }

        }

        private void PasswordShower_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The visible text box is copied into the PasswordBox only while the eye toggle is
            // checked; a null IsChecked is not equal to false, so that case copies too.
            if (ToggleEye == null || ToggleEye.IsChecked == false)
            {
                return;
            }
            else this.passwordBox.Password = this.PasswordShower.Text;
        }

        private void hostWinow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel is set first so the window stays open unless a dialog callback sets it back
            // to false; WPF reads Cancel after this handler returns, so the callback must run
            // before then to take effect.
            e.Cancel = true;
            PromptWindow tips = new PromptWindow();

            // While isSettingNetwork is true, the allow-close callback is the last argument,
            // beside the Button_Ok5 text; otherwise it is the fifth, beside the
            // ScanDefault_ConfirmDelete text.
            if (wifiPageViewModel.isSettingNetwork)
            {
                string d_MsgTitle = (string)Application.Current.Resources["D_MsgTitle"];
                string SetWifi_ExitPrinterNetworkSetting2 = (string)Application.Current.Resources["SetWifi_ExitPrinterNetworkSetting2"];
                string Btn_Cancel = (string)Application.Current.Resources["Btn_Cancel"];
                string Button_Ok5 = (string)Application.Current.Resources["Button_Ok5"];
                MsgWindowManager.createWindowRL(d_MsgTitle, SetWifi_ExitPrinterNetworkSetting2, Btn_Cancel, Button_Ok5, null, () => { e.Cancel = false; });
            }
            else
            {
                string title = (string)Application.Current.Resources["SetWifi_ExitPrinterNetworkSetting_Title"];
                string msgContent = (string)Application.Current.Resources["SetWifi_ExitPrinterNetworkSetting"];
                string left = (string)Application.Current.Resources["ScanDefault_ConfirmDelete"];
                string right = (string)Application.Current.Resources["Btn_Cancel"];
                MsgWindowManager.createWindowRL(title, msgContent, left, right, () => { e.Cancel = false; }, null);
            }
            tips.ShowDialog();
        }

        private void Panel_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Removes the handlers Panel_Loaded added, so a page loaded again does not receive
            // each event twice.
            hostWinow.Closing -= hostWinow_Closing;
            combox.SelectionChanged -= wifiPageViewModel.combox_Selected;
            if (PasswordShower != null)
            {
                PasswordShower.TextChanged -= PasswordShower_TextChanged;
            }

        }
        /// <summary>
        /// 输入限制，非法字符不能输入
        /// 不能超过32位
        /// </summary>
        private void Combo_TextChanged(object sender, TextChangedEventArgs e)
        {
            //获取用户输入数据
            var inputText = combox.Text;
            // The hint text and empty text are exempt, so only real input is limited.
            if (!string.IsNullOrEmpty(inputText) && inputText != SelectWifiPageViewModel.SSID_HINTTEXT)
            {
                // For example, a pasted 35-character SSID is cut to its first 32 characters and
                // the caret moved to position 32; a repeated call then sees length 32 and stops.
                if (inputText.Length > 32)
                {

                    combox.Foreground = new SolidColorBrush(Colors.Black);
                    combox.Text = inputText.Substring(0, 32);
                    //光标位置，一般在字母最后
                    TextBox editableTextBox = (TextBox)combox.Template.FindName("PART_EditableTextBox", combox);
                    editableTextBox.SelectionStart = editableTextBox.Text.Length;

                }

            }

        }


        private void combox_LostFocus(object sender, RoutedEventArgs e)
        {
            //combox没有数据源字符串，combox显示输入框的提示文本
            if (string.IsNullOrEmpty(combox.Text))
            {
                combox.Text = SelectWifiPageViewModel.SSID_HINTTEXT;
                combox.Foreground = new SolidColorBrush(Colors.Gray);

            }

        }

        private void combox_GotFocus(object sender, RoutedEventArgs e)
        {

            // The hint is cleared only in editable mode; in list mode the text is left as it is.
            if (combox.IsEditable)
            {
                if (combox.Text == SelectWifiPageViewModel.SSID_HINTTEXT)
                {
                    combox.Text = string.Empty;
                    combox.Foreground = new SolidColorBrush(Colors.Black);
                }
            }

        }

        /// <summary>
        /// 在可视树中查找指定类型和名字的子控件
        /// </summary>
        private List<T> GetChildObjects<T>(DependencyObject parentObj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();
            // Walks the visual tree depth first: each matching child is added before its
            // descendants, and an empty name matches every element of type T.
            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(parentObj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(parentObj, i);
                if (child is T && (((T)child).Name == name || string.IsNullOrEmpty(name)))
                {
                    childList.Add((T)child);
                }
                childList.AddRange(this.GetChildObjects<T>(child, name));
            }
            return childList;
        }
    }
}
