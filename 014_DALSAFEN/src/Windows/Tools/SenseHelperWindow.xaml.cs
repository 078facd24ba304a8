/*
 * Converts a width or height measured at one screen resolution into the matching value at another
 * by scaling it with the ratio new/original for that axis. The four resolution text boxes are
 * parsed into fields by EnsureResolutionValues, which every conversion and ratio update calls
 * first. Preset radio buttons write a fixed width and height into either the original or the
 * target boxes and refresh the X and Y ratio boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Windows.Tools
{
    /// <summary>
    /// Interaction logic for SenseHelperWindow.xaml
    /// </summary>
    public partial class SenseHelperWindow : Window
    {
        /// <summary>
        /// Parsed resolution values, overwritten on each EnsureResolutionValues call.
        /// </summary>
        float ScreenNewHeight;
        float ScreenNewWidth;
        float ScreenOrgHeight;
        float ScreenOrgWidth;

        public SenseHelperWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True only when all four boxes parse as floats; &amp;&amp; stops at the first failure, so
        /// TryParse sets that field to 0 and the fields after it keep their earlier values.
        /// </summary>
        bool EnsureResolutionValues()
        {
            return
                float.TryParse(tbxOrgWidth.Text, out ScreenOrgWidth) &&
                float.TryParse(tbxOrgHeight.Text, out ScreenOrgHeight) &&
                float.TryParse(tbxNewWidth.Text, out ScreenNewWidth) &&
                float.TryParse(tbxNewHeight.Text, out ScreenNewHeight);
        }

        private void tbxOrgWidthValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbxOrgWidthValue.Text))
            {
                float OrgWidthValue;

                // Example: original width 540, new width 720 and input 100 give 720 / 540 * 100 ≈
                // 133.33; an original width of 0 gives Infinity or NaN, since float division
                // doesn't throw.
                if (float.TryParse(tbxOrgWidthValue.Text, out OrgWidthValue) && EnsureResolutionValues())
                {
                    tbxNewWidthValue.Text = ((ScreenNewWidth / ScreenOrgWidth) * OrgWidthValue).ToString();
                    tbxOrgWidthValue.Background = Brushes.White;
                }
                else
                {
                    // An unparsable input or any unparsable resolution box clears the result and
                    // marks the input orange-red.
                    tbxNewWidthValue.Text = "";
                    tbxOrgWidthValue.Background = Brushes.OrangeRed;
                }
            }
            else
            {
                // Empty input only resets the colour; the previously converted value stays in the
                // result box.
                tbxOrgWidthValue.Background = Brushes.White;
            }
        }

        /// <summary>
        /// Works the same way as the width handler, using the height ratio.
        /// </summary>
        private void tbxOrgHeightValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbxOrgHeightValue.Text))
            {
                float OrgHeightValue;

                if (float.TryParse(tbxOrgHeightValue.Text, out OrgHeightValue) && EnsureResolutionValues())
                {
                    tbxNewHeightValue.Text = ((ScreenNewHeight / ScreenOrgHeight) * OrgHeightValue).ToString();
                    tbxOrgHeightValue.Background = Brushes.White;
                }
                else
                {
                    tbxNewHeightValue.Text = "";
                    tbxOrgHeightValue.Background = Brushes.OrangeRed;
                }
            }
            else
            {
                tbxOrgHeightValue.Background = Brushes.White;
            }
        }

        void SetOrgScreenResValues(int width, int height)
        {
            tbxOrgWidth.Text = width.ToString();
            tbxOrgHeight.Text = height.ToString();

            SetRatioValues();
        }

        void SetNewScreenResValues(int width, int height)
        {
            tbxNewWidth.Text = width.ToString();
            tbxNewHeight.Text = height.ToString();

            SetRatioValues();
        }

        /// <summary>
        /// Leaves both ratio boxes unchanged unless all four resolution boxes parse.
        /// </summary>
        void SetRatioValues()
        {
            if (EnsureResolutionValues())
            {
                tbxXRatio.Text = (ScreenNewWidth / ScreenOrgWidth).ToString();
                tbxYRatio.Text = (ScreenNewHeight / ScreenOrgHeight).ToString();
            }
        }

        /// <summary>
        /// Presets are passed as width, height in portrait order, for example 540 by 960.
        /// </summary>
        private void rbtnQHD_Checked(object sender, RoutedEventArgs e)
        {
            SetOrgScreenResValues(540, 960);
        }
        
        private void rbtnWXGA_Checked(object sender, RoutedEventArgs e)
        {
            SetOrgScreenResValues(600, 1024);
        }

        private void rbtn720P_Checked(object sender, RoutedEventArgs e)
        {
            SetOrgScreenResValues(720, 1280);
        }

        private void rbtnWVGA_Checked(object sender, RoutedEventArgs e)
        {
            SetOrgScreenResValues(480, 800);
        }

        private void rbtnWVGATo_Checked(object sender, RoutedEventArgs e)
        {
            SetNewScreenResValues(480, 800);
        }

        private void rbtnQHDTo_Checked(object sender, RoutedEventArgs e)
        {
            SetNewScreenResValues(540, 960);
        }

        private void rbtnWXGATo_Checked(object sender, RoutedEventArgs e)
        {
            SetNewScreenResValues(600, 1024);
        }

        private void rbtn720PTo_Checked(object sender, RoutedEventArgs e)
        {
            SetNewScreenResValues(720, 1280);
        }
    }
}
