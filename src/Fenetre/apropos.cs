/*
 * About window whose title line is built from Version and Year, and whose hyperlinks open outside
 * the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour APropos.xaml
    /// </summary>
    public partial class APropos : Window
    {
        public string Version = "1.0";
        public int Year = 2018;

        public APropos()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Call after setting Version and Year: an object initializer assigns them only after the
        /// constructor has run.
        /// </summary>
        public void Reassigne()
        {
            Build_Name.Text = "Calcul_Mental V" + Version +" (" + Year.ToString() + ").";
        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
