/*
 * A Windows Forms user control whose constructor only runs the designer's InitializeComponent.
 */
namespace PrideNix.DesktopApp.Core.Views
{
    public partial class UserControl1 : System.Windows.Forms.UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
