/*
 * Main window that shows every entry loaded by XML_Data as a card with its name, last change date,
 * question and subject counts, and buttons to edit or play it. On load it builds that list, reads
 * the user settings, asks once whether to enable automatic updates and, if they are on, reads
 * release notes and offers to open the newer version's archive. Each card passes its position in
 * XML_Data.CMData through IDButton.ID, and the handlers load that entry with XML_Data.LoadCM
 * before opening another window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalculMental.Classe;
using CalculMental.Custom_Object;

namespace CalculMental
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindowOLD : Window
    {
        public string Version = "0.8";
        public int Year = 2018;
        /// <summary>
        /// Created and reloaded in Window_Loaded; FirstOpen and the options button rely on it, so
        /// they assume the window has loaded.
        /// </summary>
        public UserSettings Settings;

        public MainWindowOLD()
        {
            InitializeComponent();
        }

        private void FirstOpen()
        {
            // Yes is the default button; Cancel leaves CheckForUpdate as it was, but FirstOpen is
            // still cleared and saved below, so the question is asked only once whatever the
            // answer.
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
            string RawLatestVersion = @"https://updates.example/Calcul_Mental/master/Note%20Mise%20A%20Jour.txt";
            string download = @"https://updates.example/Calcul_Mental/archive/master.zip";
            // Used only to read the release notes; the download link is handed to the shell
            // instead.
            System.Net.WebClient client = new System.Net.WebClient();
            string RawText;
            string[] Note;
            string NewVersion;
            string[] splitVersion;
            string NewVersion2;


            try
            {
                // The client, the stream and its reader are closed once the notes are read.
                using (client)
                using (Stream s = client.OpenRead(RawLatestVersion))
                using (StreamReader m = new StreamReader(s))
                    RawText = m.ReadToEnd();


            }
            catch
            {
                // Any failure to fetch the notes, such as having no connection, ends the check
                // silently.
                return;
            }

            // Expects the version on the second line after the first "V", ending at a space or at
            // the line's end: "Calcul_Mental V1.2 (2018)" gives "1.2". Notes without a second
            // line or without a V on it are not checked.
            Note = RawText.Split('\n');

            // If the text after the V begins with a space this stays empty; CheckUpdateVersion
            // then splits it into one empty part that does not parse and returns false, so no
            // update is offered.
            NewVersion = "";
            if (Note.Length < 2 || !Note[1].Contains("V")) return;
            splitVersion = Note[1].Split('V');
            NewVersion2 = splitVersion[1];

            int i = 0;
            while (i < NewVersion2.Length && NewVersion2[i] != ' ')
            {
                NewVersion += NewVersion2[i];
                i++;
            }
            Console.WriteLine(NewVersion);
            // Only a version strictly newer than Version prompts the user; Yes opens the archive
            // link with the shell, while No and Cancel do nothing.
            if (CheckUpdateVersion(NewVersion))
            {

                switch (MessageBox.Show("Une nouvelle version est disponible voulez-vous la télécharger?", "Mise a jour", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
                {
                    case MessageBoxResult.Yes:
                        System.Diagnostics.Process.Start(download);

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
        /// Compares dot-separated parts left to right as integers: with Version "0.8", "1.0" is
        /// newer at the first part (1 &gt; 0), "0.7" is older at the second (7 &lt; 8), and "0.8.1"
        /// is newer because it has a part beyond the two of Version. Equal versions run out of
        /// parts and reach the final false.
        /// </summary>
        private bool CheckUpdateVersion(string NewV)
        {
            string[] NewVersion = NewV.Split('.');
            string[] CurrentVersion = Version.Split('.');
            for (int i = 0; i < NewVersion.Length; i++)
            {
                if (i >= CurrentVersion.Length)
                    return true;
                // A part that is not a whole number, such as "1.2b", is not taken as newer.
                if (!int.TryParse(NewVersion[i], out _))
                    return false;
                if (int.Parse(NewVersion[i]) > int.Parse(CurrentVersion[i]))
                    return true;
                else if (int.Parse(NewVersion[i]) < int.Parse(CurrentVersion[i]))
                    return false;
            }


            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            XML_Data.FirstLaunch = false;
            RecreateCMList();

            Settings = new UserSettings();
            Settings.Reload();

            // FirstOpen runs before the update test so that answering Yes on the first launch
            // checks for an update at once.
            if (Settings.FirstOpen)
                FirstOpen();
            if (Settings.CheckForUpdate)
                CheckUpdate();
        }

        /// <summary>
        /// Reloads XML_Data and clears the panel before rebuilding, so calling it again after an
        /// entry is created leaves no duplicate cards.
        /// </summary>
        private void RecreateCMList()
        {
            XML_Data.LoadCMData();
            List_CalculMental.Children.Clear();
            // Position of the entry in XML_Data.CMData, given to each card's buttons as ID and
            // advanced once per entry.
            int index = 0; 


            foreach (Classe.CM item in XML_Data.CMData)
            {

                GroupBox carte = new GroupBox();
                carte.Background = new SolidColorBrush(Colors.AliceBlue);
                carte.BorderBrush = new SolidColorBrush(Color.FromRgb(204, 204, 204));

                Grid grid = new Grid();

                // Four columns: name and date take three shares of the spare width and the counts
                // one share, while the icon and button columns size to their content.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto }); // split bouton

                Grid title_datemodif = new Grid();
                title_datemodif.RowDefinitions.Add(new RowDefinition());
                // The title row takes the remaining height; the date row sizes to its text.
                title_datemodif.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                TextBlock cmName = new TextBlock() { Text = item.Nom, FontSize = 26 };
                cmName.SetValue(Grid.RowProperty, 0);
                title_datemodif.Children.Add(cmName);


                TextBlock cmUpdate = new TextBlock() { Text = "Derniére modification : " + item.Update.ToShortDateString(), FontSize = 10 };
                cmUpdate.SetValue(Grid.RowProperty, 1);
                title_datemodif.Children.Add(cmUpdate);

                title_datemodif.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(title_datemodif);


                Grid countImg = new Grid();
                countImg.RowDefinitions.Add(new RowDefinition());
                countImg.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                Image imgQ = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Icone-07.png")), Width = 30 };
                imgQ.SetValue(Grid.RowProperty, 0);
                Image imgS = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Icone-02.png")), Width = 30 };
                imgS.SetValue(Grid.RowProperty, 1);
                countImg.Children.Add(imgQ);
                countImg.Children.Add(imgS);

                countImg.SetValue(Grid.ColumnProperty, 1);

                grid.Children.Add(countImg);


                Grid count = new Grid();
                count.RowDefinitions.Add(new RowDefinition());
                count.RowDefinitions.Add(new RowDefinition());

                TextBlock cmCountQuestion = new TextBlock() { Text = item.Questions.Count.ToString() + " Q", FontSize = 20 };
                cmCountQuestion.SetValue(Grid.RowProperty, 0);
                count.Children.Add(cmCountQuestion);

                TextBlock cmCountTheme = new TextBlock() { Text = item.Sujet.ToString() + " Sujet", FontSize = 20 };
                cmCountTheme.SetValue(Grid.RowProperty, 1);
                count.Children.Add(cmCountTheme);

                count.SetValue(Grid.ColumnProperty, 2);
                grid.Children.Add(count);

                Grid button = new Grid();
                button.RowDefinitions.Add(new RowDefinition());
                button.RowDefinitions.Add(new RowDefinition());
                button.RowDefinitions.Add(new RowDefinition());

                // All three buttons of a card share the same ID so each handler loads the entry of
                // its own card.
                IDButton parametre = new IDButton() { Margin = new Thickness(1),  ID = index};
                parametre.Click += new RoutedEventHandler(CM_Parametre_Click);
                Image imgP = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Icone-06.png")), Width = 30, Height = 15 };
                parametre.Content = imgP;
                parametre.SetValue(Grid.RowProperty, 0);
                button.Children.Add(parametre);

                IDButton play = new IDButton() { Margin = new Thickness(1), ID = index };
                play.Click += new RoutedEventHandler(CM_Play_Click);
                Image imgl = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Icone-05.png")), Width = 30, Height = 15 };
                play.Content = imgl;
                play.SetValue(Grid.RowProperty, 1);
                button.Children.Add(play);


                IDButton preview = new IDButton() { Margin = new Thickness(1), ID = index };
                preview.Click += new RoutedEventHandler(CM_Preview_Click);
                Image imgaP = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Icone-04.png")), Width = 30, Height = 15 };
                preview.Content = imgaP;
                preview.SetValue(Grid.RowProperty, 2);
                button.Children.Add(preview);
                
                button.SetValue(Grid.ColumnProperty, 3);
                grid.Children.Add(button);



                carte.Content = grid;
                List_CalculMental.Children.Add(carte);
                index++;
            }

        }

        private void Main_Info_Click(object sender, RoutedEventArgs e)
        {
            // Values are passed by initializer, so Reassigne is called afterwards to write them
            // into the title line.
            Fenetre.APropos apropos = new Fenetre.APropos() { Year = this.Year, Version = this.Version };
            apropos.Reassigne();
            apropos.ShowDialog();
        }

        private void Main_Parametre_Click(object sender, RoutedEventArgs e)
        {
            Fenetre.Options fenetreOptions = new Fenetre.Options(Settings);
            fenetreOptions.ShowDialog();
        }

        private void CM_Parametre_Click(object sender, RoutedEventArgs e)
        {
            // Loads the card's entry by its position, then replaces this window with the editor.
            IDButton id = sender as IDButton;

            XML_Data.LoadCM(id.ID);

            Fenetre.Parametre_CM PCM = new Fenetre.Parametre_CM();
            // Assigned before Close so the application's main window refers to the editor rather
            // than to the window being closed.
            Application.Current.MainWindow = PCM;
            this.Close();
            PCM.Show();

        }

        private void CM_Play_Click(object sender, RoutedEventArgs e)
        {
            // Loads the entry, then shows the slideshow modally with the list still open
            // underneath.
            IDButton id = sender as IDButton;
            XML_Data.LoadCM(id.ID);

            Fenetre.Diaporama diaporama = new Fenetre.Diaporama();
            diaporama.ShowDialog();
        }

        private void CM_Preview_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the name dialog modally; only an OK answer creates the entry under the
            // "Fichier Data/" folder and rebuilds the cards so it appears.
            Fenetre.Ajout_NewCM fenetreNewCM = new Fenetre.Ajout_NewCM();
            fenetreNewCM.ShowDialog();
            if (fenetreNewCM.Reponse == Fenetre.WindowBackCall.OK)
            {
                // Reads the dialog's text box after it has closed; the dialog already checked the
                // name against existing names and forbidden characters.
                XML_Data.CreateNewCM(fenetreNewCM.CM_Name.Text, "Fichier Data/");
                RecreateCMList();
            }
        }
    }
}
