// Stand-in for the maker's shared WPF UI library: tells WPF that the default styles of the
// library's controls (TemplatedPage, TemplatedWindow, WarningWindow) are in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
