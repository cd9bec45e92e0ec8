using System.IO;
using System.Windows.Controls;
using CalculMental.Classe;

namespace CalculMental.Custom_Object
{
    /// <summary>
    /// A node of the main window's tree: a folder under Fichier Data, or an exercise set, whose CM
    /// is then held in CalculMental (null for a folder).
    /// </summary>
    public class TVICalMen : TreeViewItem
    {
        public CM CalculMental;
        public string PATH = "";
        public FolderType Type = FolderType.Folder;
        public FolderType ParentType = FolderType.Folder;

        /// <summary>
        /// The name of the node's folder, the last part of PATH.
        /// </summary>
        public string Nom()
        {
            return Path.GetFileName(PATH);
        }
    }
}
