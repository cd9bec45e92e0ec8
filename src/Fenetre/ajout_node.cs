/*
 * Asks for a name and a node type, refusing names that are empty, hold a file-name-forbidden
 * character or are already in nameUsed. On OK it sets mbr and stores the type picked in CM_Type.
 * nameUsed and base_Type are public for the caller to set before showing the dialog, and mbr and
 * type are read after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CalculMental.Fenetre
{
    public partial class Ajout_Node : Window
    {
        /// <summary>
        /// Keeps its default, None, if the window is closed by its frame instead of a button.
        /// </summary>
        public MessageBoxResult mbr;
        public CalculMental.Classe.FolderType type;
        public bool classe = true;
        public bool theme = false;

        private ToolTip toolTip;
        public List<string> nameUsed = new List<string>();
        /// <summary>
        /// Read only by InitFolderType, which the constructor runs while this is still its default;
        /// a caller that sets it later must call InitFolderType again.
        /// </summary>
        public CalculMental.Classe.FolderType base_Type;
        /// <summary>
        /// Maps CM_Type.SelectedIndex to a type (0 CM, 1 Folder, 2 Classe, 3 Chapitre), so its
        /// order must match the choices in CM_Type.
        /// </summary>
        private CalculMental.Classe.FolderType[] ft = new CalculMental.Classe.FolderType[] { CalculMental.Classe.FolderType.CM, CalculMental.Classe.FolderType.Folder, CalculMental.Classe.FolderType.Classe, CalculMental.Classe.FolderType.Chapitre};

        public Ajout_Node()
        {
            InitializeComponent();
            InitFolderType();
        }

        public void InitFolderType()
        {
            // Under a Chapitre both the class and theme choices are hidden; under a Classe only
            // the class choice is.
            if (base_Type == CalculMental.Classe.FolderType.Chapitre)
            {
                CM_Type_Classes.Visibility = Visibility.Collapsed;
                CM_Type_Theme.Visibility = Visibility.Collapsed;
            }
            else if (base_Type == CalculMental.Classe.FolderType.Classe)
            {
                CM_Type_Classes.Visibility = Visibility.Collapsed;
            }

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\/<>?|:*\\\\]");
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(CM_Name.Text);

            if (mc.Count == 0)
            {
                if (string.IsNullOrEmpty(CM_Name.Text))
                    MessageBox.Show("Un Nom doit être défini", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (nameUsed.Contains(CM_Name.Text))
                    MessageBox.Show("Un autre fichier porte déjà le même nom", "Erreur", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                {
                    mbr = MessageBoxResult.OK;
                    type = ft[CM_Type.SelectedIndex];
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
            mbr = MessageBoxResult.Cancel;
            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same check as on OK, run on each edit: invalid text opens the box's ToolTip, or
            // wraps other tooltip content in a ToolTip created once; valid text closes only that
            // wrapper.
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
