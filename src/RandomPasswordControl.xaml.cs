/*
 * Length picker whose text box holds the password length. Its buttons step the length by one
 * between 1 and 50 and recolour it by strength, and passwordLength parses the text for callers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Passcrate
{
    public partial class RandomPasswordControl
    {
		public RandomPasswordControl()
		{
            InitializeComponent();
        }

        private void btnIncreaseControl_Click(object sender, RoutedEventArgs e)
        {
            int currentLength = passwordLength;
            if (currentLength != -1)
            {
                int len = currentLength + 1;
                // The check is on the old value: 49 steps to 50, while 50 does nothing.
                if(currentLength < 50)
                {
                    txtPwLen.Text = len.ToString();
                    setColor(len);
                }
            }
        }
        private void setColor(int len)
        {
            // Lengths under 8 are red, 8 to 11 yellow, and 12 or more green; e.g. stepping from 11
            // to 12 turns the text green.
            if(len < 8)
                txtPwLen.Foreground = new SolidColorBrush(Colors.Red);
            else if(len >= 8 && len < 12)
                txtPwLen.Foreground = new SolidColorBrush(Colors.Yellow);
            else
                txtPwLen.Foreground = new SolidColorBrush(Colors.Green);
        }

        private void btnDecreaseControl_Click(object sender, RoutedEventArgs e)
        {
            int currentLength = passwordLength;
            if (currentLength != -1)
            {
                int len = currentLength - 1;
                if (currentLength > 1)
                {
                    txtPwLen.Text = len.ToString();
                    setColor(len);
                }
            }
        }

        public int passwordLength
        {
            get
            {
                Int32 result;
                // Any integer text is returned as typed, even outside 1–50, and only unparsable
                // text gives -1.
                if (Int32.TryParse(txtPwLen.Text, out result))
                    return result;
                return -1;
            }
        }
    }
}
