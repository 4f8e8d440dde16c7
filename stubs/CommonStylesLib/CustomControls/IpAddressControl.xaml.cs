// Stand-in for the maker's shared WPF UI library: four octet boxes of an IPv4 address.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CommonStylesLib.CustomControls
{
    /// <summary>
    /// Called with the octet box whose number left the range, and the range's minimum and maximum.
    /// </summary>
    public delegate void OutOfRangeEventHandler(object sender, int min, int max);

    /// <summary>
    /// Four octet boxes kept in step with the AddressText of the <see cref="IpAddressViewModel"/>
    /// that is the control's DataContext (bind it, e.g. DataContext="{Binding IpAddressText}").
    /// The boxes take digits only; "." moves to the next box. When an octet goes above 255,
    /// OutOfRange is raised with that box (still holding the entered text), 0 and 255, and the box
    /// is then set to 255.
    /// </summary>
    public partial class IpAddressControl : UserControl
    {
        private const int OctetMin = 0;
        private const int OctetMax = 255;

        private readonly TextBox[] octets;
        private IpAddressViewModel model;
        private bool syncing;

        public event OutOfRangeEventHandler OutOfRange;

        public IpAddressControl()
        {
            InitializeComponent();
            octets = new[] { Octet1, Octet2, Octet3, Octet4 };
            foreach (var box in octets)
            {
                box.PreviewTextInput += Octet_PreviewTextInput;
                box.TextChanged += Octet_TextChanged;
                DataObject.AddPastingHandler(box, Octet_Pasting);
            }
            DataContextChanged += IpAddressControl_DataContextChanged;
        }

        private void IpAddressControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (model != null)
            {
                model.PropertyChanged -= Model_PropertyChanged;
            }
            model = DataContext as IpAddressViewModel;
            if (model != null)
            {
                model.PropertyChanged += Model_PropertyChanged;
                ReadAddress();
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!syncing && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(IpAddressViewModel.AddressText)))
            {
                ReadAddress();
            }
        }

        private void Octet_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == ".")
            {
                // "." ends this octet: the caret goes to the next box.
                var index = Array.IndexOf(octets, (TextBox)sender);
                if (index >= 0 && index < octets.Length - 1)
                {
                    octets[index + 1].Focus();
                    octets[index + 1].SelectAll();
                }
                e.Handled = true;
                return;
            }
            e.Handled = !e.Text.All(IsDigit);
        }

        private void Octet_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !text.All(IsDigit))
            {
                e.CancelCommand();
            }
        }

        private void Octet_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (syncing)
            {
                return;
            }
            var box = (TextBox)sender;
            var digits = new string(box.Text.Where(IsDigit).ToArray());
            if (digits != box.Text)
            {
                // Setting Text raises this handler again with the cleaned text.
                box.Text = digits;
                box.CaretIndex = digits.Length;
                return;
            }
            if (digits.Length > 3 || (digits.Length > 0 && int.Parse(digits) > OctetMax))
            {
                OutOfRange?.Invoke(box, OctetMin, OctetMax);
                box.Text = OctetMax.ToString();
                box.CaretIndex = box.Text.Length;
                return;
            }
            WriteAddress();
        }

        /// <summary>
        /// Boxes to model: the four octets joined by dots, or empty when all are empty.
        /// </summary>
        private void WriteAddress()
        {
            if (model == null)
            {
                return;
            }
            string address = octets.All(b => b.Text.Length == 0)
                ? ""
                : string.Join(".", octets.Select(b => b.Text));
            syncing = true;
            try
            {
                model.AddressText = address;
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>
        /// Model to boxes: the dotted text split into the four boxes.
        /// </summary>
        private void ReadAddress()
        {
            var parts = (model.AddressText ?? "").Split('.');
            syncing = true;
            try
            {
                for (int i = 0; i < octets.Length; i++)
                {
                    octets[i].Text = i < parts.Length ? parts[i] : "";
                }
            }
            finally
            {
                syncing = false;
            }
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
