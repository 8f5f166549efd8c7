/*
 * Shows which capture engine is in use: SetActiveEngine sets the engine name and tag and shows the
 * info callout only for Windows Graphics Capture.
 */
using System.Windows;

namespace Galretor
{
    public partial class ExperimentalMenuWindow : Window
    {
        public ExperimentalMenuWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The flag alone decides all three controls, so calling this again switches them.
        /// </summary>
        public void SetActiveEngine(bool usingWgc)
        {
            if (usingWgc)
            {
                TxtActiveEngineName.Text = "Windows Graphics Capture";
                TxtActiveEngineTag.Text = "EXPERIMENTAL";
                EngineInfoCallout.Visibility = Visibility.Visible;
            }
            else
            {
                TxtActiveEngineName.Text = "GDI (BitBlt)";
                TxtActiveEngineTag.Text = "DEFAULT";
                EngineInfoCallout.Visibility = Visibility.Collapsed;
            }
        }
    }
}
