/*
 * Shows the About text from settings, with the [Client Name] placeholder replaced by the entity
 * name, and puts the application version in the label.
 */
using System.Windows.Forms;

namespace EvveRo.CustomControls
{
    /// <summary>
    /// Custom object with information about app
    /// </summary>
    public partial class TBAbout : UserControl
    {
        public TBAbout()
        {
            InitializeComponent();
            TTerms.Text = Properties.Settings.Default.txDoc_About.ToString().Replace("[Client Name]", Default.vEntity_Name_Entity);
            lVersion.Text = Default.gAppCnstETLTopVrsn;
        }
    }
}
