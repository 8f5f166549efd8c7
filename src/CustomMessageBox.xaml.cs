/*
 * Shows a small dialog with a title, a message, an optional link, and a colour, icon and button
 * label that depend on the type. It sits at the bottom-right of the primary screen's work area.
 * The constructor fills the named controls and picks the style. The Loaded handler positions the
 * window once its size is known, and the click handlers copy or open the link or close the window.
 * The static Show moves onto the UI thread and opens either this dialog or CustomMessageBoxModern
 * modally, depending on a setting.
 */
using System.Windows;
using System.Windows.Input;

namespace Galretor
{
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Path markup strings that Geometry.Parse turns into the icon; the error and warning types
        /// share the first one.
        /// </summary>
        private const string TriangleAlertPath = "M21.73,18 L13.73,4 A2,2 0 0 0 10.27,4 L2.27,18 A2,2 0 0 0 4,21 H20 A2,2 0 0 0 21.73,18 Z M12,9 v4 M12,17 h.01";
        private const string CircleCheckPath = "M22,12 A10,10 0 1 1 2,12 A10,10 0 1 1 22,12 Z M9,12 L11,14 L15,10";
        private const string InfoPath = "M22,12 A10,10 0 1 1 2,12 A10,10 0 1 1 22,12 Z M12,16 v-4 M12,8 h.01";

        public CustomMessageBox(string title, string message, string type, string? url = null)
        {
            InitializeComponent();
            Loaded += CustomMessageBox_Loaded;

            TxtTitle.Text = title;
            TxtMessage.Text = message;

            // A null, empty or whitespace-only url leaves the link area and TxtUrl as they are.
            if (!string.IsNullOrWhiteSpace(url))
            {
                UrlContainer.Visibility = Visibility.Visible;
                TxtUrl.Text = url;
            }

            string colorResourceKey;
            string iconPathData;

            // The comparison is exact and case-sensitive, so any other value, such as "Error",
            // gets the info styling.
            if (type == "error")
            {
                colorResourceKey = "CardPink";
                iconPathData = TriangleAlertPath;
                BtnOk.Content = "Close";
            }
            else if (type == "warning")
            {
                colorResourceKey = "CardYellow";
                iconPathData = TriangleAlertPath;
                BtnOk.Content = "Understood";
            }
            else if (type == "success")
            {
                colorResourceKey = "CardGreen";
                iconPathData = CircleCheckPath;
                BtnOk.Content = "Awesome!";
            }
            else
            {
                colorResourceKey = "CardBlue";
                iconPathData = InfoPath;
                BtnOk.Content = "OK";
            }

            // The brush is read once from the application resources, so the button and chip keep
            // it even if that resource is replaced later.
            var brush = (System.Windows.Media.Brush)Application.Current.Resources[colorResourceKey];
            BtnOk.Background = brush;
            IconChip.Background = brush;
            IconPath.Data = System.Windows.Media.Geometry.Parse(iconPathData);
        }

        /// <summary>
        /// Runs on Loaded because ActualWidth and ActualHeight are still zero before the first
        /// layout pass.
        /// </summary>
        private void CustomMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            double workingRight;
            double workingBottom;

            if (screen != null)
            {
                var wa = screen.WorkingArea;
                workingRight = wa.Right;
                workingBottom = wa.Bottom;

                // Divide by DPI to get WPF logic units
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                // Example: a work-area right edge of 2560 at a scale of 1.25 gives 2048 units, so
                // a 400-wide window gets Left = 2048 - 400 - 10 = 1638.
                workingRight /= dpi.DpiScaleX;
                workingBottom /= dpi.DpiScaleY;
            }
            else
            {
                // Without a primary screen, falls back to WPF's work area, which is already in
                // device-independent units.
                workingRight = SystemParameters.WorkArea.Right;
                workingBottom = SystemParameters.WorkArea.Bottom;
            }

            // Position in the bottom right corner
            this.Left = workingRight - this.ActualWidth - 10;
            this.Top = workingBottom - this.ActualHeight - 10;
        }

        /// <summary>
        /// Clipboard access can throw; if it does, the exception is caught and ignored and the
        /// button keeps its label.
        /// </summary>
        private void BtnCopyLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(TxtUrl.Text);
                BtnCopyLink.Content = "Copied!";
            }
            catch { }
        }

        private void BtnOpenLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open the text with its associated handler, for
                // example a browser for an http address; any failure is caught and ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(TxtUrl.Text) { UseShellExecute = true });
            }
            catch { }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        public static void Show(string title, string message, string type = "info", string? url = null)
        {
            // Invoke runs the lambda on the UI thread and blocks the caller until ShowDialog
            // returns, which is when the dialog closes, so background threads can call this
            // directly.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (SettingsManager.Current.UseExperimentalUi)
                {
                    var msg = new CustomMessageBoxModern(title, message, type, url);
                    msg.ShowDialog();
                }
                else
                {
                    var msg = new CustomMessageBox(title, message, type, url);
                    msg.ShowDialog();
                }
            });
        }
    }
}
