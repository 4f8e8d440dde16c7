// Stand-in for the maker's shared WPF UI library: the wizard page base. Its template (PageDictionary.xaml)
// shows the page content above a row of back, third, secondary and primary buttons.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonStylesLib.BaseControls
{
    /// <summary>
    /// A page whose template shows its content above a row of buttons. Each button is bound to one
    /// of the ...CommandE commands and shows only while that command is set; the primary, secondary
    /// and third buttons show the matching ...TextE text. All are dependency properties, so XAML
    /// can bind them.
    /// </summary>
    public class TemplatedPage : Page
    {
        public static readonly DependencyProperty BackCommandEProperty =
            DependencyProperty.Register(nameof(BackCommandE), typeof(ICommand), typeof(TemplatedPage));

        public static readonly DependencyProperty PrimaryButtonCommandEProperty =
            DependencyProperty.Register(nameof(PrimaryButtonCommandE), typeof(ICommand), typeof(TemplatedPage));

        public static readonly DependencyProperty SecondaryButtonCommandEProperty =
            DependencyProperty.Register(nameof(SecondaryButtonCommandE), typeof(ICommand), typeof(TemplatedPage));

        public static readonly DependencyProperty ThirdButtonCommandEProperty =
            DependencyProperty.Register(nameof(ThirdButtonCommandE), typeof(ICommand), typeof(TemplatedPage));

        public static readonly DependencyProperty PrimaryTextEProperty =
            DependencyProperty.Register(nameof(PrimaryTextE), typeof(string), typeof(TemplatedPage));

        public static readonly DependencyProperty SecondaryTextEProperty =
            DependencyProperty.Register(nameof(SecondaryTextE), typeof(string), typeof(TemplatedPage));

        public static readonly DependencyProperty ThirdTextEProperty =
            DependencyProperty.Register(nameof(ThirdTextE), typeof(string), typeof(TemplatedPage));

        static TemplatedPage()
        {
            // Pages derived from this one keep this key, so they all take the template of
            // Themes/Generic.xaml.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplatedPage),
                new FrameworkPropertyMetadata(typeof(TemplatedPage)));
        }

        /// <summary>
        /// Command of the back button (left end of the row).
        /// </summary>
        public ICommand BackCommandE
        {
            get { return (ICommand)GetValue(BackCommandEProperty); }
            set { SetValue(BackCommandEProperty, value); }
        }

        /// <summary>
        /// Command of the primary button (right end of the row).
        /// </summary>
        public ICommand PrimaryButtonCommandE
        {
            get { return (ICommand)GetValue(PrimaryButtonCommandEProperty); }
            set { SetValue(PrimaryButtonCommandEProperty, value); }
        }

        /// <summary>
        /// Command of the secondary button (left of the primary one).
        /// </summary>
        public ICommand SecondaryButtonCommandE
        {
            get { return (ICommand)GetValue(SecondaryButtonCommandEProperty); }
            set { SetValue(SecondaryButtonCommandEProperty, value); }
        }

        /// <summary>
        /// Command of the third button (left of the secondary one).
        /// </summary>
        public ICommand ThirdButtonCommandE
        {
            get { return (ICommand)GetValue(ThirdButtonCommandEProperty); }
            set { SetValue(ThirdButtonCommandEProperty, value); }
        }

        public string PrimaryTextE
        {
            get { return (string)GetValue(PrimaryTextEProperty); }
            set { SetValue(PrimaryTextEProperty, value); }
        }

        public string SecondaryTextE
        {
            get { return (string)GetValue(SecondaryTextEProperty); }
            set { SetValue(SecondaryTextEProperty, value); }
        }

        public string ThirdTextE
        {
            get { return (string)GetValue(ThirdTextEProperty); }
            set { SetValue(ThirdTextEProperty, value); }
        }
    }
}
