/*
 * Shows a starting quantity in a text box and, once closed, reports whether the user confirmed and
 * which whole number was entered; callers read IsConfirm and Quantity after closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace mset.NSWritingFrame
{
    /// <summary>
    /// BatchQuantityDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BatchQuantityDialog : Window
    {
        /// <summary>
        /// Holds the constructor's quantity as text; edits in the text box do not update it.
        /// </summary>
        String quantityText;

        public BatchQuantityDialog(int quantity)
        {
            InitializeComponent();
            quantityText = quantity.ToString();
            QuantityTextControl.Text = quantityText;
        }


        public string QuantityText
        {
            get { return quantityText; }
            set { quantityText = value; }
        }

        public Boolean IsConfirm { get; internal set; }

        public int Quantity
        {
            get
            {
                int ret = 0;
                // Parses the live text box, so non-integer input such as "12a" yields 0.
                if (int.TryParse(QuantityTextControl.Text, out ret))
                {
                    return ret;
                }
                else
                {
                    return 0;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the caller sees it once the window shuts.
            IsConfirm = true;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IsConfirm = false;
            this.Close();

        }


    }
}
