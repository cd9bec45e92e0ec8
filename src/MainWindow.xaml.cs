/*
 * Shows the exercise sets and folders stored under "Fichier Data/" as a tree, with a detail panel
 * for the selected node and a context menu on each node that creates, renames, deletes,
 * duplicates, copies, cuts and pastes folders on disk. Window_Loaded builds the whole tree from
 * disk through AddTreeNode, which recurses into folders and hands each exercise-set folder to
 * LoadCM. It then reloads the user settings and, while XML_Data.AppOpen is still false, asks the
 * first-launch question and may check online for a newer version. Opening a context menu stores
 * its node in Selected, and the menu handlers read that node. After changing the disk they clear a
 * node's children and read them back from disk, so the tree always mirrors the folders. Copier or
 * Couper leaves a node in Copied and sets isCopying for Coller, and a rename goes through
 * RenameOne and the EscapeRename flag.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using CalculMental.Classe;
using CalculMental.Fenetre;
using CalculMental.Custom_Object;

using System.IO;

using System.Xml.Linq;

namespace CalculMental
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Node whose context menu was opened last; every context-menu handler reads it rather than
        /// the tree's current selection.
        /// </summary>
        TVICalMen Selected;
        /// <summary>
        /// Node being renamed, kept apart from Selected because another menu can open before the
        /// rename ends.
        /// </summary>
        TVICalMen RenameOne;
        /// <summary>
        /// Node remembered by Copier or Couper; it is null until one is clicked and again after a
        /// cut node is pasted, and Coller then does nothing.
        /// </summary>
        TVICalMen Copied;

        /// <summary>
        /// Created and reloaded in Window_Loaded; FirstOpen, CheckUpdate and the options window use
        /// it, so they need that load to have run.
        /// </summary>
        public UserSettings Settings;

       
        /// <summary>
        /// Compared part by part with the number found online; each part goes to int.Parse
        /// unchecked, so it must hold only dot-separated whole numbers.
        /// </summary>
        public String Version = "1.0";
        public int Year = 2018;

        /// <summary>
        /// True after Copier, false after Couper; MenuPaste_Click copies the folder when true and
        /// moves it when false.
        /// </summary>
        public Boolean isCopying = false;

        /// <summary>
        /// When true, the open rename box is finished or cancelled, so a later Enter or LostFocus
        /// does not act on it.
        /// </summary>
        Boolean EscapeRename = false;


        /// <summary>
        /// Indexed by (int)FolderType in AddTreeNode, so the order must follow the enum's values;
        /// with seven entries only values 0 to 6 have an icon.
        /// </summary>
        private string[] ImageNames = new string[] {   "pack://application:,,,/Images/Icone_20X/Icone-11_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-02_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-13_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-01_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-14_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-15_20X.png",
                                                        "pack://application:,,,/Images/Icone_20X/Icone-16_20X.png"}; 

        #region Constructeur
        public MainWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Load Methode

        #region MenuDeroulant
        /// <summary>
        /// Yes or No sets CheckForUpdate, while Cancel or closing the box leaves it unchanged; in
        /// every case FirstOpen is cleared and saved, so the question comes only once.
        /// </summary>
        private void FirstOpen()
        {
            switch (MessageBox.Show("Voulez-vous activer les mises a jours automatiques?", "Mise a jour", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
            {
                case MessageBoxResult.Yes:
                    Settings.CheckForUpdate = true;
                    break;
                case MessageBoxResult.No:
                    Settings.CheckForUpdate = false;
                    break;
                case MessageBoxResult.Cancel:
                    break;
                default:
                    break;
            }
            Settings.FirstOpen = false;
            Settings.Save();
        }

        private void CheckUpdate()
        {
            string url = "https://updates.example/Calcul_Mental/Note%20Mise%20A%20Jour.txt";

            System.Net.WebClient client = new System.Net.WebClient();
            string DlPage;
            try
            {
                // The client, the stream and its reader are closed once the page is read.
                using (client)
                using (System.IO.Stream stream = client.OpenRead(url))
                using (StreamReader reader = new StreamReader(stream))
                    DlPage = reader.ReadToEnd();
                
            }
            catch
            {
                // Any failure to download or read the page ends the check without a message, and
                // loading goes on.
                return;
            }

            // The first line of the page is skipped; the version is read from the second line,
            // taken after its first 'V' and up to the next space or the line's end, so for
            // "Version V1.2 (..." it gives "1.2". A page without such a line is not checked.
            string[] structPage = DlPage.Split(new char[] { '\n' });
            
            string NewVersion = "";

            if (structPage.Length < 2 || !structPage[1].Contains("V")) return;
            // Only the text between the first and second 'V' is kept; for the line "V1.2 build"
            // the split gives "" and "1.2 build", and the loop below keeps "1.2".
            string txt = structPage[1].Split(new char[] { 'V' })[1];

            int i = 0;
            // Characters are copied up to the first space, or to the end of that piece when it
            // holds no space.
            while (i < txt.Length && txt[i] != ' ')
            {
                NewVersion += txt[i].ToString();
                i++;
            }

            Console.WriteLine(NewVersion);

            // True only when the online number is strictly newer; an equal or older number just
            // logs "No Update".
            if(CheckUpdateVersion(NewVersion))
            {

                switch (MessageBox.Show("Une nouvelle version est disponible voulez-vous la télécharger?", "Mise a jour", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
                {
                    case MessageBoxResult.Yes:
                        // Hands the archive address to the system's default handler, so the
                        // download happens outside the application.
                        System.Diagnostics.Process.Start("https://updates.example/Calcul_Mental/archive/master.zip");
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        break;
                    default:
                        break;
                }
            }
            else
            {
                Console.WriteLine("No Update");
            }

        }

        /// <summary>
        /// Compares from left to right, and the first part that differs decides. For "1.0.1"
        /// against "1.0" the first two parts are equal, then index 2 is past the current parts, so
        /// it returns true. "1.0" against "1.0" runs off the end and returns false. "0.9" returns
        /// false at its first part. An empty NewV gives one empty part that fails TryParse, so it
        /// returns false.
        /// </summary>
        private bool CheckUpdateVersion(string NewV)
        {
            string[] sNewV = NewV.Split(new char[] { '.' });
            string[] sActV = Version.Split(new char[] { '.' });

            for (int i = 0; i < sNewV.Length; i++)
            {
                if(i >= sActV.Length)
                {
                    return true;
                }

                // A part that is not a whole number, such as "1.2b", is not taken as newer.
                if (!int.TryParse(sNewV[i], out _))
                {
                    return false;
                }

                if(int.Parse(sNewV[i]) >  int.Parse(sActV[i]))
                {
                    return true;
                }

                if (int.Parse(sNewV[i]) < int.Parse(sActV[i]))
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Euclid's algorithm by recursion: PGCD(12, 18) has remainder 12, then PGCD(18, 12) has 6,
        /// then PGCD(12, 6) has 0 and returns 6. A divisor of zero throws DivideByZeroException at
        /// the modulo.
        /// </summary>
        private int PGCD(int dividende, int diviseur)
        {
            int reste = dividende % diviseur;

            if (reste == 0)
                return diviseur;
            else
                return PGCD(diviseur, reste);
        }

        #endregion

        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            XML_Data.FirstLaunch = false;

            // The tree is built before the settings load, so the set data are read even when the
            // dialogs below are shown.
            RecreateCMList();

            Settings = new UserSettings();

            Settings.Reload();

            // The flag is set to true at the end of the block, so the first-open question and the
            // update check run only on the first load.
            if(!XML_Data.AppOpen)
            {
                //Chargement de l'application
                if(Settings.FirstOpen)
                {
                    FirstOpen();
                }

                if(Settings.CheckForUpdate)
                {
                    CheckUpdate();
                }

                XML_Data.AppOpen = true;
            }
            
            // Shows the panel in its error layout, which hides the set buttons until a node is
            // selected.
            ReloadInfo(new TVICalMen() { CalculMental = new ErrorCM() { message = "" } });
        }

        /// <summary>
        /// Rebuilds the whole tree from disk, so every open rename box or previous node is
        /// discarded.
        /// </summary>
        private void RecreateCMList()
        {
            Arborescence.Items.Clear();

            // The root's menu is built with racine set, so it can't be renamed, deleted,
            // duplicated, copied or cut.
            Arborescence.ContextMenu = CreateContextMenu(FolderType.Folder, true);

            Arborescence.PATH = "Fichier Data/";

            // Au premier lancement le dossier n'existe pas encore.
            Directory.CreateDirectory("Fichier Data/");
            AddTreeNode("Fichier Data/", Arborescence);

        }

        /// <summary>
        /// Recursive. Each sub-folder is typed in this order: Config.xml makes it an exercise set
        /// through LoadCM, else TypeInfo.xml gives its stored type, parent type and open state,
        /// else it is a plain Folder. CM, CMCorrection and CMError nodes are not descended into, so
        /// folders inside a set never appear.
        /// </summary>
        private void AddTreeNode(string path, TreeViewItem parent)
        {
            //Get All SubDirectory
            var folders = Directory.GetDirectories(path);

            foreach (var folder in folders)
            {
                // Each folder starts from these values, so one without TypeInfo.xml does not take
                // those read for an earlier sibling.
                FolderType parentType = FolderType.Folder;
                bool open = false;

                Console.WriteLine(folder);

                TVICalMen newone = new TVICalMen();
                FolderType type;

                if (File.Exists(Path.Combine(folder, "Config.xml")))
                {
                    //Directory Is A CalculMental
                    LoadCM(folder, newone, out type);
                }
                else if (File.Exists(Path.Combine(folder, "TypeInfo.xml")))
                {
                    // The file is written by TreeExpand. A missing attribute or a value that does
                    // not parse throws here, and nothing in this method catches it.
                    XDocument doc = XDocument.Load(Path.Combine(folder, "TypeInfo.xml"));
                    XElement info = doc.Element("Information");

                    type = (FolderType)int.Parse(info.Attribute("Type").Value);
                    parentType = (FolderType)int.Parse(info.Attribute("Parent").Value);
                    open = bool.Parse(info.Attribute("Open").Value);
                }
                else
                {
                    type = FolderType.Folder;
                }

               
                //Add an Icon And the Name
                StackPanel pan = new StackPanel() { Orientation = Orientation.Horizontal };

                ////For Changing The Icon
                Image img = new Image();
                img.Height = 20;
                // The icon is chosen by the folder type's value, which indexes ImageNames.
                img.Source = new BitmapImage(new Uri(ImageNames[(int)type]));
                pan.Children.Add(img);

                //For Changing The Text
                TextBlock txt = new TextBlock() { Text = Path.GetFileName(folder) };
                pan.Children.Add(txt);


                newone.Header = pan;
                newone.ContextMenu = CreateContextMenu(type);
                // PATH holds the folder path as returned by GetDirectories, which every later disk
                // operation on this node starts from.
                newone.PATH = folder;

                newone.Type = type;
                newone.ParentType = parentType;
                newone.IsExpanded = open;

                // These handlers are attached after IsExpanded is set from the file, so building
                // the tree does not rewrite TypeInfo.xml.
                newone.Expanded += TreeExpand;
                newone.Collapsed += TreeExpand;

                switch (type)
                {
                    case FolderType.CM:
                    case FolderType.CMCorrection:
                    case FolderType.CMError:
                        break;
                    default:
                        AddTreeNode(folder, newone);
                        break;
                }

      

                // The node is added after its children were read, so its subtree is complete when
                // it appears.
                parent.Items.Add(newone);
            }

        }


        /// <summary>
        /// Every node gets the same menu; only "Nouveau" is disabled on exercise-set types, so
        /// nothing can be created inside a set. The root "Fichier Data" keeps only "Nouveau" and
        /// "Coller".
        /// </summary>
        private ContextMenu CreateContextMenu(FolderType type, bool racine = false)
        {
            ContextMenu cMenu = new ContextMenu();
            cMenu.Opened += ContextMenu_Opened;

            //New
            MenuItem menuNew = new MenuItem();


            menuNew.Click += MenuNew_Click;
            menuNew.Header = "Nouveau";

            Image img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-17_20X.png"));
            menuNew.Icon = img;

            switch (type)
            {           
                case FolderType.CM:
                case FolderType.CMCorrection:
                case FolderType.CMCorrectionError:
                case FolderType.CMError:
                    menuNew.IsEnabled = false;
                    break;
                default:
                    break;
            }

            cMenu.Items.Add(menuNew);

            //Rename
            menuNew = new MenuItem();


            menuNew.Click += MenuRename_Click;
            menuNew.Header = "Renommer";
            // Here and in the entries below, racine only disables an item; the root still gets the
            // full menu.
            menuNew.IsEnabled = !racine;

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-18_20X.png"));
            menuNew.Icon = img;


            cMenu.Items.Add(menuNew);

            //Delete
            menuNew = new MenuItem();


            menuNew.Click += MenuDelete_Click;
            menuNew.Header = "Supprimer";
            menuNew.IsEnabled = !racine;

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-10_20X.png"));
            menuNew.Icon = img;

            cMenu.Items.Add(menuNew);

            //Duplicate
            menuNew = new MenuItem();


            menuNew.Click += MenuDuplicate_Click;
            menuNew.Header = "Dupliquer";
            menuNew.IsEnabled = !racine;

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-19_20X.png"));
            menuNew.Icon = img;

            cMenu.Items.Add(menuNew);



            Separator sep = new Separator();

            cMenu.Items.Add(sep);

            //Copy

            menuNew = new MenuItem();


            menuNew.Click += MenuCopy_Click;
            menuNew.Header = "Copier";
            menuNew.IsEnabled = !racine;

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-21_20X.png"));
            menuNew.Icon = img;

            cMenu.Items.Add(menuNew);

            //Cut

            menuNew = new MenuItem();


            menuNew.Click += MenuCut_Click;
            menuNew.Header = "Couper";
            menuNew.IsEnabled = !racine;

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-20_20X.png"));
            menuNew.Icon = img;

            cMenu.Items.Add(menuNew);

            //Paste

            menuNew = new MenuItem();


            menuNew.Click += MenuPaste_Click;
            // Coller is never disabled here, not even on exercise sets; MenuPaste_Click makes that
            // check itself.
            menuNew.Header = "Coller";

            img = new Image();
            img.Height = 20;
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-22_20X.png"));
            menuNew.Icon = img;

            cMenu.Items.Add(menuNew);



            return cMenu;
        }

        /// <summary>
        /// Loads a set in two steps, Config.xml and then Data.xml. A failure in either step makes
        /// an ErrorCM whose message names the file, adds it to XML_Data.CMDataError, links it to
        /// the node and sets CMError. Only a set whose two files both load is added to
        /// XML_Data.CMData. The type stays CM, or becomes CMCorrection when the set has Correction.
        /// </summary>
        private void LoadCM(string name, TVICalMen newone, out FolderType type)
        {
            type = FolderType.CM;

            //Load of CM
            XDocument doc;

            
            CM cm = new CM();
            try
            {
                doc = XDocument.Load(Path.Combine(name, "Config.xml"));
                XElement dataCM = doc.Element("DATA");
                cm = CM.LoadXElement(dataCM);
            }
            catch (Exception)
            {
                type = FolderType.CMError;
               
                ErrorCM cmError = new ErrorCM() { message = "Problème avec le fichier Config.xml" };
                XML_Data.CMDataError.Add(cmError);
             
                newone.CalculMental = cmError;
                return;
            }


            //Load of Questions
            try
            {
                doc = XDocument.Load(Path.Combine(name, "Data.xml"));
                
                cm.LoadQuestionsXElement(doc.Element("Questions"));

                XML_Data.CMData.Add(cm);

                // PathInfo is the set's own folder, and Path_Base is the folder that holds it.
                cm.PathInfo = name;
                // The set lives where it is found, even after its folder or a parent folder was
                // renamed, moved or pasted.
                cm.Path_Base = Path.GetDirectoryName(name);

                //Link of the Icon and Name
                newone.CalculMental = cm;
            }
            catch(Exception)
            {
                type = FolderType.CMError;

                ErrorCM cmError = new ErrorCM() { message = "Problème avec le fichier Data.xml" };
                XML_Data.CMDataError.Add(cmError);

                newone.CalculMental = cmError;
                return;
            }

            // Reached only when both files loaded, so an error type is never replaced here.
            if (cm.Correction)
                type = FolderType.CMCorrection;


        }
               
        /// <summary>
        /// Fills the detail panel in one of three layouts: a plain folder (no CalculMental) shows
        /// its header name, an ErrorCM shows its message, and a loaded set shows its details. Only
        /// the last makes the parameter and slideshow buttons visible, so their handlers run with a
        /// set selected.
        /// </summary>
        public void ReloadInfo(TVICalMen item)
        {
            String name;
            String autor;
            String Question;
            String Sujet;
            String Time;
            String Correction;
            String Update;


            if (item.CalculMental == null)
            {
                //Not a CalculMental

                StackPanel p = item.Header as StackPanel;

                // During a rename the TextBlock is only collapsed and stays first among the
                // header's TextBlocks, so the name can still be read.
                name = p.Children.OfType<TextBlock>().First().Text;

                autor = "";
                Question = "-";
                Sujet = "-";
                Time = "-";

                Correction = "";
                Update = "";

                CM_Parametre.Visibility = Visibility.Collapsed;
                CM_Diaporama.Visibility = Visibility.Collapsed;
            }
            else
            {
                if(item.CalculMental is ErrorCM)
                {
                    ErrorCM cmError = item.CalculMental as ErrorCM;

                    name = cmError.message;


                    autor = "";
                    Question = "-";
                    Sujet = "-";
                    Time = "-";

                    Correction = "";
                    Update = "";

                    CM_Parametre.Visibility = Visibility.Collapsed;
                    CM_Diaporama.Visibility = Visibility.Collapsed;
                }
                else
                {
                    name = item.CalculMental.Nom;
                    autor = item.CalculMental.Auteur;

                    // -2 and -1 are shown as the two texts below and any other value as a count,
                    // so 10 gives "10 Questions".
                    if (item.CalculMental.NbrQuestion() == -2)
                        Question = "Inconnu";
                    else if (item.CalculMental.NbrQuestion() == -1)
                        Question = "Nombre de Questions Auto";
                    else
                        Question = item.CalculMental.NbrQuestion().ToString() + " Questions";

                    Sujet = item.CalculMental.Sujet.ToString() + " Sujets";
                    Time = "";
                    Correction = (item.CalculMental.Correction) ? "Avec Correction" : "Sans Correction";
                    // ToShortDateString follows the current culture's date format.
                    Update = "Dernière modification le " + item.CalculMental.Update.ToShortDateString();

                    CM_Parametre.Visibility = Visibility.Visible;
                    CM_Diaporama.Visibility = Visibility.Visible;
                }
            }


            CM_Title.Text = name;
            CM_Autor.Text = autor;
            CM_Question.Text = Question;
            CM_Sujet.Text = Sujet;
            CM_Time.Text = Time;
            CM_Correction.Text = Correction;
            CM_Update.Text = Update;

        }

        #endregion

        #region Mouse CM

        private void Main_Info_Click(object sender, RoutedEventArgs e)
        {
            APropos apropos = new APropos();
            // Year and Version are given to the about box before Reassigne and ShowDialog are
            // called.
            apropos.Year = Year;
            apropos.Version = Version;

            apropos.Reassigne();
            apropos.ShowDialog();
        }

        private void Main_Parametre_Click(object sender, RoutedEventArgs e)
        {
            Options options = new Options(Settings);

            options.ShowDialog();
        }

        private void CM_Parametre_Click(object sender, RoutedEventArgs e)
        {
            TVICalMen selection = Arbre.SelectedItem as TVICalMen;
            // The selected set reaches the next window through XML_Data.CM_Selected, not through a
            // parameter.
            XML_Data.CM_Selected = selection.CalculMental;
            
            Parametre_CM pCM = new Parametre_CM();
            // The parameters window becomes Application.Current.MainWindow before this one closes,
            // and it replaces this window.
            Application.Current.MainWindow = pCM;
            Close();
            pCM.Show();
        }

        private void CM_Play_Click(object sender, RoutedEventArgs e)
        {
            TVICalMen selection = Arbre.SelectedItem as TVICalMen;
            XML_Data.CM_Selected = selection.CalculMental;

            // Opened modally, so this window waits until the slideshow closes.
            Diaporama diaporama = new Diaporama();

            diaporama.ShowDialog();
        }

        private void CM_Preview_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Interfaces
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Adds a new set at the root; on OK it is created on disk and the whole tree is
            // rebuilt to show it.
            Ajout_NewCM ajout = new Ajout_NewCM();
            ajout.ShowDialog();

            if (ajout.Reponse == WindowBackCall.OK)
            {
                XML_Data.CreateNewCM(ajout.CM_Name.Text, "Fichier Data/");
                RecreateCMList();
            }

        }


        private void Main_Folder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the data folder with the system shell, using its full path.
            System.Diagnostics.Process.Start(Path.GetFullPath("Fichier Data/"));
        }

        /// <summary>
        /// TreeView Event: a menu that opens, with the mouse or the keyboard, records its node in
        /// Selected, and every context-menu action runs on that node.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            Selected = (sender as ContextMenu).PlacementTarget as TVICalMen;
        }

        private void Arborescence_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(Arbre.SelectedItem is TVICalMen)
                ReloadInfo(Arbre.SelectedItem as TVICalMen);
        }

        /// <summary>
        /// Saves the node's type, parent type and expanded state in TypeInfo.xml inside its folder,
        /// and AddTreeNode reads them back, so open folders stay open after a rebuild. In a set
        /// folder AddTreeNode checks Config.xml first, so this file does not change how the set
        /// loads.
        /// </summary>
        private void TreeExpand(object sender, RoutedEventArgs e)
        {
            TVICalMen item = sender as TVICalMen;
            string path = Path.Combine(item.PATH, item.Name);

            XDocument doc = new XDocument();
            doc.Add(new XElement("Information",
                new XAttribute("Type", (int)item.Type),
                new XAttribute("Parent", (int)item.ParentType),
                new XAttribute("Open", item.IsExpanded)));

            doc.Save(Path.Combine(path, "TypeInfo.xml"));
        }

        #endregion


        #region ContextMenu Event
        /// <summary>
        /// Context Event
        /// </summary>
        private void MenuNew_Click(object sender, RoutedEventArgs e)
        {
            FolderType type;

            // A plain folder passes its parent's type to the dialog, so a folder inherits the kind
            // of content of the node it sits in.
            if (Selected.Type == FolderType.Folder)
                type = Selected.ParentType;
            else
                type = Selected.Type;

            // The names of the folder's sub-folders are refused, so nothing is overwritten.
            Ajout_Node fenetreAjout = new Ajout_Node() { base_Type = type, nameUsed = Directory.GetDirectories(Selected.PATH).Select(Path.GetFileName).ToList() };

            fenetreAjout.InitFolderType();

            fenetreAjout.ShowDialog();

            if(fenetreAjout.mbr == System.Windows.MessageBoxResult.OK)
            {
                //Get Path
                string path = Selected.PATH;

                // The new node is created on disk first, and only then are this node's children
                // read back.
                XML_Data.CreateNewTVI(fenetreAjout.CM_Name.Text, path, fenetreAjout.type, type, false);


                Selected.Items.Clear();
                // If the node was closed, this raises Expanded, so TreeExpand records it as open.
                Selected.IsExpanded = true;

                AddTreeNode(Selected.PATH, Selected);
            }



        }

        /// <summary>
        /// Hides the name's TextBlock and adds an edit box next to it. Enter or LostFocus ends the
        /// edit through CheckRenameValue, and Escape reloads the parent. Each path rebuilds the
        /// parent's children, which throws the box away.
        /// </summary>
        private void MenuRename_Click(object sender, RoutedEventArgs e)
        {
            StackPanel p = Selected.Header as StackPanel;

            var lb = p.Children.OfType<TextBlock>();

            lb.First().Visibility = Visibility.Collapsed;

            TextBox tb = new TextBox() { Text = lb.First().Text, MinWidth = 200 };

            tb.LostFocus += Tb_LostFocus;
            tb.KeyDown += Tb_KeyDown;
            tb.Focus();

            p.Children.Add(tb);

            // Cleared so that the first Enter or LostFocus of this rename acts.
            EscapeRename = false;
            RenameOne = Selected;
        }

        private void Tb_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                CheckRenameValue();
            }
            else if(e.Key == Key.Escape)
            {


                // Set before the reload removes the box, so a LostFocus raised afterwards does not
                // rename.
                EscapeRename = true;

                TVICalMen parent = RenameOne.Parent as TVICalMen;


                parent.Items.Clear();
                parent.IsExpanded = true;

                AddTreeNode(parent.PATH, parent);

            }
        }

        private void Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckRenameValue();
        }

        /// <summary>
        /// Enter and LostFocus can both call this; the flag set at the start makes only the first
        /// call act, until OK on the name-in-use message lets the next one check a new name.
        /// </summary>
        private void CheckRenameValue()
        {
            if (EscapeRename)
                return;

            EscapeRename = true;

     
            
            TVICalMen parent = RenameOne.Parent as TVICalMen;
            StackPanel p = RenameOne.Header as StackPanel;

            var tb = p.Children.OfType<TextBox>().First();
            // The new name is checked inside the parent's folder, so "Tables" typed under "Fichier
            // Data/Maths" is looked for as "Tables" in that folder.
            string newPath = Path.Combine(parent.PATH, tb.Text);

            // An unchanged name finds the node's own folder and gets the name-in-use message.
            if (!Directory.Exists(newPath))
            {
                // This relies on the exercise-set values of FolderType coming after the folder
                // values. Set types also store the new name in their own XML, and SaveCM moves
                // their folder from PathInfo to Path_Base + Nom.
                if(RenameOne.Type >= FolderType.CM)
                {
                    //CalculMental
                    RenameOne.CalculMental.Nom = tb.Text;
                    RenameOne.CalculMental.NameChanged = true;

                    XML_Data.SaveCM(RenameOne.CalculMental);

                }
                else
                {
                    //Rename and Replace
                    Directory.Move(RenameOne.PATH, newPath);
                }

                // Reading the parent's children again removes the edit box and shows the new name.
                parent.Items.Clear();
                parent.IsExpanded = true;
                AddTreeNode(parent.PATH, parent);
            }
            else
            {
                
                MessageBoxResult mbr = MessageBox.Show("Le nom de Fichier est déjà utilisé.", "Error", MessageBoxButton.OKCancel, MessageBoxImage.Stop);

                if (mbr == MessageBoxResult.OK)
                {
                    // The box stays for another name: the next Enter or LostFocus checks it.
                    tb.Focus();
                    EscapeRename = false;
                }
                else
                {
                    //Reload
                    parent.Items.Clear();
                    parent.IsExpanded = true;
                    AddTreeNode(parent.PATH, parent);

                }
            }

        }

        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult mbr = MessageBox.Show("Etes vous sûr de vouloir supprimer le dossier selectionné ?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (mbr == MessageBoxResult.Yes)
            {
                // The folder and everything in it are removed from disk before the tree is
                // refreshed.
                Directory.Delete(Selected.PATH, true);

                TVICalMen parent = Selected.Parent as TVICalMen;


                parent.Items.Clear();
                parent.IsExpanded = true;

                AddTreeNode(parent.PATH, parent);
            }


        }

        /// <summary>
        /// Creates a numbered copy of the node's folder next to it.
        /// </summary>
        private void MenuDuplicate_Click(object sender, RoutedEventArgs e)
        {
            Regex rgx = new Regex(@"(\s\(\d+\))$");

            Console.WriteLine(Selected.PATH);
            
            // A trailing " (n)" is stripped from the path and name, so duplicating "Tables (2)"
            // numbers from "Tables" again.
            string basePath = rgx.Replace(Selected.PATH, "");

            Console.WriteLine(basePath);

            string baseName = rgx.Replace(Selected.Nom(), "");
            TVICalMen parent = Selected.Parent as TVICalMen;

            int i = 1;

            // The first free number wins: with "Tables (1)" on disk and no "Tables (2)", the copy
            // is "Tables (2)".
            while (Directory.Exists(basePath + " (" + i.ToString() + ")"))
                i++;

            // The node's folder is copied with all its files under the first free number. A set's
            // copy takes the new folder's name as its Nom; a broken set is copied as it is.
            string newPath = basePath + " (" + i.ToString() + ")";
            CopyDirectory(Selected.PATH, newPath);
            if (Selected.Type == FolderType.CM || Selected.Type == FolderType.CMCorrection)
            {
                XDocument config = XDocument.Load(Path.Combine(newPath, "Config.xml"));
                // Rewrites the Value attribute of DATA/Nom in the copy's Config.xml, so the copied
                // set shows the new folder name.
                config.Element("DATA").Element("Nom").Attribute("Value").Value = baseName + " (" + i.ToString() + ")";
                config.Save(Path.Combine(newPath, "Config.xml"));
            }
            
            parent.Items.Clear();
            parent.IsExpanded = true;

            AddTreeNode(parent.PATH, parent);

        }

        private void MenuCopy_Click(object sender, RoutedEventArgs e)
        {      
            // Only the node is remembered, and nothing on disk changes until Coller.
            Copied = Selected;
            isCopying = true;
        }

        private void MenuCut_Click(object sender, RoutedEventArgs e)
        {
            Copied = Selected;
            isCopying = false;
        }

        /// <summary>
        /// Copies, or moves after Couper, the remembered node's folder with all its files into the
        /// folder node right-clicked. Nothing is pasted inside an exercise set.
        /// </summary>
        private void MenuPaste_Click(object sender, RoutedEventArgs e)
        {
            if (Copied == null || Selected.Type >= FolderType.CM)
                return;

            // The pasted folder keeps the remembered node's name inside the right-clicked folder.
            string newPath = Path.Combine(Selected.PATH, Copied.Nom());

            if (Directory.Exists(newPath))
            {
                MessageBox.Show("Le nom de Fichier est déjà utilisé.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            if (isCopying)
                CopyDirectory(Copied.PATH, newPath);
            else
            {
                // A cut node is moved once; its old place disappears from the tree.
                Directory.Move(Copied.PATH, newPath);
                Copied = null;
            }

            // The whole tree is rebuilt, because a moved or copied folder can come from any
            // branch.
            RecreateCMList();
        }

        /// <summary>
        /// Every folder and file is listed before the copy starts, so a folder pasted inside itself
        /// is copied once.
        /// </summary>
        private static void CopyDirectory(string source, string destination)
        {
            // Destination paths come from cutting the source prefix off each listed path, so
            // "Fichier Data/A\x\q.xml" under source "Fichier Data/A" becomes destination +
            // "\x\q.xml".
            string[] folders = Directory.GetDirectories(source, "*", SearchOption.AllDirectories);
            string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);

            Directory.CreateDirectory(destination);
            foreach (string folder in folders)
                Directory.CreateDirectory(destination + folder.Substring(source.Length));
            foreach (string file in files)
                File.Copy(file, destination + file.Substring(source.Length));
        }


        #endregion
    }
}
