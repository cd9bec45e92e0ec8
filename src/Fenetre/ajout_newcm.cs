/*
 * Asks for the name of a new entry and accepts it only when it is not empty, holds none of / < > ?
 * | : * or backslash, and is not already among the existing directory names. The caller shows it
 * modally and reads Reponse once it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CalculMental.Classe;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour Ajout_NewCM.xaml
    /// </summary>
    public partial class Ajout_NewCM : Window
    {
        /// <summary>
        /// Stays Cancel unless OK_Click accepts the name, so closing the window by its frame also
        /// reports Cancel.
        /// </summary>
        public WindowBackCall Reponse = WindowBackCall.Cancel;

        private ToolTip toolTip;
        private List<string> nameUsed = new List<string>();

        public Ajout_NewCM()
        {
            InitializeComponent();
            // Read once at opening; OK_Click refuses only an exact, case-sensitive match with one
            // of these names.
            nameUsed = XML_Data.GetAllDirectoryName();

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\/<>?|:*\\\\]");
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(CM_Name.Text);

            // Forbidden characters are tested first; an empty name has none, so it reaches the
            // missing-name message, while a name of spaces only passes every check.
            if (mc.Count == 0)
            {
                if (string.IsNullOrEmpty(CM_Name.Text))
                    MessageBox.Show("Un Nom doit être défini", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (nameUsed.Contains(CM_Name.Text))
                    MessageBox.Show("Un autre fichier porte déjà le même nom", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    Reponse = WindowBackCall.OK;
                    Close();
                }
            }
            else
            {
                if (CM_Name.ToolTip is ToolTip ttip)
                    ttip.IsOpen = true;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Reponse = WindowBackCall.Cancel;
            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // On each edit, invalid text opens the box's ToolTip, or wraps other tooltip content
            // in a ToolTip created once; valid text closes and drops only that wrapper.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\/<>?|:*\\\\]");
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(CM_Name.Text);
            if (mc.Count > 0)
            {
                if (CM_Name.ToolTip != null)
                {
                    if (CM_Name.ToolTip is ToolTip ttip)
                    {
                        ttip.IsOpen = true;
                        ttip.StaysOpen = false;
                    }
                    else if (toolTip == null)
                    {
                        Console.WriteLine("test");
                        toolTip = new ToolTip();
                        toolTip.Content = CM_Name.ToolTip;
                        toolTip.StaysOpen = false;
                        toolTip.IsOpen = true;
                    }
                }
            }
            else if (toolTip != null)
            {
                toolTip.IsOpen = false;
                toolTip = null;
            }
        }
    }
}
