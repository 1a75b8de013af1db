using System.Windows;
using System.Windows.Controls;

namespace ChromaAlerts.Components
{
    /// <summary>
    /// Interaction logic for IconRotation.xaml
    /// </summary>
    public partial class IconRotation : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the 3D viewport; this class never touches the rotation.
        /// </summary>
        public IconRotation()
        {
            InitializeComponent();
        }
    }
}
