/*
 * Chooses the item template for the device list: WsdDeviceInforViewModel items get the
 * "dev_templage" resource looked up from the static page, and every other item gets no template.
 */
using belsatra.ViewModels.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.ViewModels
{
    /// <summary>
    /// 列表模板切换
    /// </summary>
    public class DeviceListDataTemplateSelector : DataTemplateSelector
    {
        public DeviceListDataTemplateSelector()
        {
        }

        /// <summary>
        /// Must be set to the hosting page before the list renders; while it is null,
        /// SelectTemplate returns null even for device items.
        /// </summary>
        public static Page _pageListPrinter = null;
        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            if (item != null && item is WsdDeviceInforViewModel)
            {
                return _pageListPrinter?.FindResource("dev_templage") as DataTemplate;
                
            }
            return null;
        }
    }
}
