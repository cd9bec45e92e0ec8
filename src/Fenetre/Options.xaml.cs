/*
 * Shows one setting, the update check, as a checkbox tied by hand to a UserSettings object passed
 * in by the caller: the constructor copies the setting into the box, OK and Apply copy it back and
 * call Save, and Reset reloads the box from the restored settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour Options.xaml
    /// </summary>
    public partial class Options : Window
    {
        public UserSettings stg;

        public Options(UserSettings _stg)
        {
            InitializeComponent();
            stg = _stg;
            UpdateComponent();
        }

        private void UpdateComponent()
        {
            Properties_Update.IsChecked = stg.CheckForUpdate;
        }

        private void SaveChange()
        {
            stg.CheckForUpdate = Properties_Update.IsChecked.Value;

            stg.Save();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            SaveChange();
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            SaveChange();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without SaveChange leaves stg as it was, so any change made to the box is
            // dropped.
            this.Close();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            stg.Reset();
            // The box is read again after Reset so it shows the restored value.
            UpdateComponent();
        }
    }
}
