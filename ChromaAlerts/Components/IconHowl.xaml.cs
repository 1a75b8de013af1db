using System.Windows;
using System.Windows.Controls;

namespace ChromaAlerts.Components
{
    /// <summary>
    /// Interaction logic for IconHowl.xaml
    /// </summary>
    public partial class IconHowl : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the canvas and ellipse from XAML; there is no other logic.
        /// </summary>
        public IconHowl()
        {
            InitializeComponent();

        }

    }
}
