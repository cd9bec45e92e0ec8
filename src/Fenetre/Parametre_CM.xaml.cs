/*
 * Edits the CM held in XML_Data.CM_Selected. LoadData copies its fields into the controls,
 * RegenerateQuestions builds one row per question plus a final add row, and SaveAll copies the
 * controls back and writes the CM through XML_Data.SaveCM. The local Questions list is the CM's
 * own list, so adding, deleting or editing a question changes the CM in memory at once, while the
 * other fields change only when SaveAll runs. Each row finds its question through a 1-based ID,
 * which is renumbered on every rebuild. The chargementTermine flag keeps some change handlers
 * quiet while the controls are being filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using CalculMental.Classe;
using CalculMental.Custom_Object;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour Parametre_CM.xaml
    /// </summary>
    public partial class Parametre_CM : Window
    {
        /// <summary>
        /// The CM being edited, taken from XML_Data when the window loads; every save and script
        /// check works on it.
        /// </summary>
        private CM CM_Selected;
        /// <summary>
        /// Same list object as CM_Selected.Questions once loaded; a row's ID is its position in
        /// this list plus one.
        /// </summary>
        private List<Question> Questions;
        /// <summary>
        /// Kept so that closing this window also closes the help window; each help click replaces
        /// it.
        /// </summary>
        private Script_Help script_Help;

        /// <summary>
        /// False while controls are being filled, so the subject-count and script-text handlers do
        /// nothing; LoadData sets it back to true at its end.
        /// </summary>
        bool chargementTermine = true;

        public Parametre_CM()
        {
            // Cleared before InitializeComponent so that change events raised while the XAML
            // builds the controls are ignored.
            chargementTermine = false;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        private void LoadData()
        {
            // The assignments below raise change events, and the handlers that test this flag
            // return at once.
            chargementTermine = false;
            CM_Selected = XML_Data.CM_Selected;




            Titre_CM.Text = CM_Selected.Nom;
            SousTitre_CM.Text = CM_Selected.SousTitre;
            NombreSujet_CM.Value = CM_Selected.Sujet;
            EndTitle_CM.Text = CM_Selected.MessageFin;
            TimeVisibility_CM.IsChecked = CM_Selected.VisibilitéTemps;
            Decompte_CM.IsChecked = CM_Selected.Décompte;
            Correction_CM.IsChecked = CM_Selected.Correction;
            TimeType_CM.SelectedIndex = CM_Selected.IndicateurTemps;
            Questions = CM_Selected.Questions;
            Script_CM.IsChecked = CM_Selected.IsScripted;
            textEditor.Text = CM_Selected.Script;

            RegenerateQuestions();

            chargementTermine = true;

            // Run once here, after the flag is set, so the status line matches the loaded script.
            CheckScript();
        }

        /// <summary>
        /// Clears the grid and rebuilds every row from Questions, then adds a final row holding the
        /// plus image. It is called after each add, edit and delete, so each row's ID again equals
        /// its list position plus one.
        /// </summary>
        private void RegenerateQuestions()
        {
            QuestionList_CM.Children.Clear();
            QuestionList_CM.RowDefinitions.Clear();
            int i = 0;
            foreach (Question q in Questions)
            {
                QuestionList_CM.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                Grid Question = new Grid() { Name = "Question" + (i + 1).ToString() };
                Question.SetValue(Grid.RowProperty, i);
                // Column 0 is 21 px wide and holds the number, a 1 px vertical line pushed to its
                // right edge by the 20 px margin, and a bottom line spanning both columns.
                Question.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(21) });
                Question.ColumnDefinitions.Add(new ColumnDefinition());

                TextBlock Num_Q = new TextBlock() { Text = (i + 1).ToString(), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                Num_Q.SetValue(Grid.ColumnProperty, 0);
                Question.Children.Add(Num_Q);

                Rectangle divider = new Rectangle() { Width = 1, Margin = new Thickness(20, 0, 0, 0), Fill = new SolidColorBrush(Colors.Black) };
                divider.SetValue(Grid.ColumnProperty, 0);
                Question.Children.Add(divider);

                Rectangle dividerH = new Rectangle() { Height = 1, VerticalAlignment = VerticalAlignment.Bottom, Fill = new SolidColorBrush(Colors.Black) };
                dividerH.SetValue(Grid.ColumnProperty, 0);
                dividerH.SetValue(Grid.ColumnSpanProperty, 2);
                Question.Children.Add(dividerH);

                GroupBox Question_Panel = new GroupBox() { Margin = new Thickness(0, 0, 0, 1), Background = new SolidColorBrush(Colors.AliceBlue) };
                Question_Panel.SetValue(Grid.ColumnProperty, 1);

                Grid QuestionInPanel = new Grid() { Margin = new Thickness(0, 5, 0, 0) };
                // Columns 0 and 1 size to the first button and the time box, column 2 takes the
                // remaining width for the description, and columns 3 and 4 are 55 px each for the
                // edit and delete buttons.
                QuestionInPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                QuestionInPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                QuestionInPanel.ColumnDefinitions.Add(new ColumnDefinition());
                QuestionInPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(55) });
                QuestionInPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(55) });

                // This first button opens the question editor through the same handler as the
                // button in column 3.
                IDButton Question_Ajout = new IDButton() { Margin = new Thickness(1), ID = i + 1 };
                Question_Ajout.SetValue(Grid.ColumnProperty, 0);
                Question_Ajout.Click += Question_Parametre_Click;
                Image AddImg = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone/Icone-06.png")), Width = 40, Height = 40 };
                Question_Ajout.Content = AddImg;
                QuestionInPanel.Children.Add(Question_Ajout);

                Grid TimeArea = new Grid();
                TimeArea.SetValue(Grid.ColumnProperty, 1);
                TimeArea.RowDefinitions.Add(new RowDefinition());
                TimeArea.RowDefinitions.Add(new RowDefinition());
                StackPanel TimeArea_text = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                TimeArea_text.SetValue(Grid.RowProperty, 0);


                Image TimeText_Img = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone/Icone-08.png")), Height = 24 };
                TimeArea_text.Children.Add(TimeText_Img);
                TextBlock TimeText = new TextBlock() { Text = "Temps de visualisation (s)", VerticalAlignment = VerticalAlignment.Center };
                TimeArea_text.Children.Add(TimeText);

                TimeArea.Children.Add(TimeArea_text);

                // Value is set here, before ValueChanged is attached below, so building the row
                // does not trigger a save; the box accepts 1 to 3600 seconds.
                IDIntegerUpDown TimeArea_UpDown = new IDIntegerUpDown()
                {
                    Value = q.Temp,
                    Minimum = 1,
                    Maximum = 3600,
                    Margin = new Thickness(1),
                    ID = i + 1,
                };
                TimeArea_UpDown.SetValue(Grid.RowProperty, 1);
                TimeArea_UpDown.ValueChanged += Time_ValueChanged;

                TimeArea.Children.Add(TimeArea_UpDown);

                QuestionInPanel.Children.Add(TimeArea);

                TextBlock AreaDescription = new TextBlock() { Margin = new Thickness(10, 1, 1, 1), FontSize = 16, Text = q.Description };
                AreaDescription.SetValue(Grid.ColumnProperty, 2);
                QuestionInPanel.Children.Add(AreaDescription);

                IDButton Question_Parametre = new IDButton() { Margin = new Thickness(10, 1, 1, 1), ID = i + 1 };
                Question_Parametre.SetValue(Grid.ColumnProperty, 3);
                Question_Parametre.Click += Question_Parametre_Click;
                Image ParametreImg = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone/Icone-09.png")), Width = 40, Height = 40 };
                Question_Parametre.Content = ParametreImg;
                QuestionInPanel.Children.Add(Question_Parametre);

                IDButton Question_Supprimer = new IDButton() { Margin = new Thickness(10, 1, 1, 1), ID = i + 1 };
                Question_Supprimer.SetValue(Grid.ColumnProperty, 4);
                Question_Supprimer.Click += Question_Delete_Click;
                Image SupprimerImg = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/Icone_20X/Icone-10_20X.png")), Width = 40, Height = 40 };
                Question_Supprimer.Content = SupprimerImg;
                QuestionInPanel.Children.Add(Question_Supprimer);

                Question_Panel.Content = QuestionInPanel;
                Question.Children.Add(Question_Panel);
                QuestionList_CM.Children.Add(Question);
                i++;
            }

            // Extra row at index Questions.Count for adding a question; with 2 questions it sits
            // in row 2 and shows the number 3.
            QuestionList_CM.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Grid DefaultQuestion = new Grid() { Name = "Question" + (i + 1).ToString() };
            DefaultQuestion.SetValue(Grid.RowProperty, i);
            DefaultQuestion.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(21) });
            DefaultQuestion.ColumnDefinitions.Add(new ColumnDefinition());

            TextBlock DefaultNum_Q = new TextBlock() { Text = (i + 1).ToString(), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            DefaultNum_Q.SetValue(Grid.ColumnProperty, 0);
            DefaultQuestion.Children.Add(DefaultNum_Q);

            Rectangle Defaultdivider = new Rectangle() { Width = 1, Margin = new Thickness(20, 0, 0, 0), Fill = new SolidColorBrush(Colors.Black) };
            Defaultdivider.SetValue(Grid.ColumnProperty, 0);
            DefaultQuestion.Children.Add(Defaultdivider);

            Rectangle DefaultdividerH = new Rectangle() { Height = 1, VerticalAlignment = VerticalAlignment.Bottom, Fill = new SolidColorBrush(Colors.Black) };
            DefaultdividerH.SetValue(Grid.ColumnProperty, 0);
            DefaultdividerH.SetValue(Grid.ColumnSpanProperty, 2);
            DefaultQuestion.Children.Add(DefaultdividerH);

            GroupBox Default_Question_Panel = new GroupBox() { Margin = new Thickness(0, 0, 0, 1), HorizontalAlignment = HorizontalAlignment.Left, Background = new SolidColorBrush(Colors.AliceBlue) };
            Default_Question_Panel.SetValue(Grid.ColumnProperty, 1);

            Image content = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Images/plus.png")), Height = 46, Margin = new Thickness(0, 5, 0, 0) };
            // Only the plus image reacts to the click, not the whole panel.
            content.MouseLeftButtonUp += new MouseButtonEventHandler(NewQuestion_MouseLeftButtonUp);
            Default_Question_Panel.Content = content;
            DefaultQuestion.Children.Add(Default_Question_Panel);
            QuestionList_CM.Children.Add(DefaultQuestion);
        }

        /// <summary>
        /// Opens a modal editor on the question at a 0-based index. When the editor closes,
        /// whatever its Contenue holds is put back into that slot and the rows are rebuilt.
        /// </summary>
        private void ShowQuestionDialog(int index_Question)
        {
            Question RefToEdit = Questions[index_Question];

            CreateurQuestion editor = new CreateurQuestion()
            {
                Contenue = RefToEdit,
                Cm_Selected = CM_Selected
            };

            editor.ShowDialog();
            // ShowDialog blocks until the editor closes, so Contenue here is the editor's final
            // value.
            Questions[index_Question] = editor.Contenue;

            RegenerateQuestions();
        }

        private void NewQuestion_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // ID is the 0-based position the question takes: with 3 questions, the new one gets ID
            // 3 and is shown in row 4.
            Questions.Add(new Question() { ID = Questions.Count });

            // Every question, old and new, is padded so Content and Corrections hold at least one
            // formula per subject, counted as the CM holds it. Sujet is the index the formula is
            // added at. Lists are never shrunk.
            foreach (Question quest in Questions)
            {
                while (quest.Content.Count < CM_Selected.Sujet)
                {
                    quest.Content.Add(new FormuleFixe() { Sujet = quest.Content.Count });
                }

                while (quest.Corrections.Count < CM_Selected.Sujet)
                {
                    quest.Corrections.Add(new FormuleFixe() { Sujet = quest.Corrections.Count });
                }
            }

            // The rows are rebuilt before the dialog so the new question is already listed;
            // ShowQuestionDialog rebuilds them again after editing.
            RegenerateQuestions();

            // Count - 1 is the index of the question just added.
            ShowQuestionDialog(Questions.Count - 1);

        }

        private void Question_Parametre_Click(object sender, RoutedEventArgs e)
        {
            IDButton button = sender as IDButton;
            // Row IDs are 1-based, so 1 is subtracted to get the list index.
            ShowQuestionDialog(button.ID - 1);
        }

        /// <summary>
        /// Removes the row's question from the list; like an added question, it is saved with OK
        /// or Apply.
        /// </summary>
        private void Question_Delete_Click(object sender, RoutedEventArgs e)
        {
            IDButton button = sender as IDButton;
            // Removing a question shifts the later ones down one place: deleting row 2 of 3 calls
            // RemoveAt(1), and the rebuild renumbers the remaining rows 1 and 2.
            Questions.RemoveAt(button.ID - 1);
            RegenerateQuestions();
        }

        private void Explorer_CM_Click(object sender, RoutedEventArgs e)
        {
            // Directory of the running assembly; the CM's folder is Path_Base and then Nom beneath
            // it.
            string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string pathToDir = $"{path}\\{CM_Selected.Path_Base}\\{CM_Selected.Nom}";
            Console.WriteLine(pathToDir);

            // A folder path given to Process.Start is opened through the shell.
            Process.Start(pathToDir);
        }

        /// <summary>
        /// Copies every control back into CM_Selected and writes it with XML_Data.SaveCM, whose
        /// result goes only to the console. OK, Apply and every change of a question's time call
        /// it.
        /// </summary>
        private void SaveAll()
        {
            // NameChanged is set only when the title differs, so saving under the same title
            // leaves the flag as it was.
            if (CM_Selected.Nom != Titre_CM.Text)
            {
                CM_Selected.Nom = Titre_CM.Text;
                CM_Selected.NameChanged = true;
            }

            // An empty subject box keeps the current count.
            CM_Selected.Sujet = NombreSujet_CM.Value ?? CM_Selected.Sujet;
            CM_Selected.SousTitre = SousTitre_CM.Text;
            CM_Selected.MessageFin = EndTitle_CM.Text;
            CM_Selected.VisibilitéTemps = TimeVisibility_CM.IsChecked.Value;
            CM_Selected.IndicateurTemps = TimeType_CM.SelectedIndex;
            // Questions was taken from the CM in LoadData; assigning it back keeps the CM holding
            // the list edited here.
            CM_Selected.Questions = Questions;
            CM_Selected.IsScripted = Script_CM.IsChecked.Value;
            CM_Selected.Décompte = Decompte_CM.IsChecked.Value;
            CM_Selected.Correction = Correction_CM.IsChecked.Value;
            CM_Selected.Script = textEditor.Text;

            if (XML_Data.SaveCM(CM_Selected))
                Console.WriteLine("Sauvegarde terminé pour {0}", CM_Selected.Nom);
            else
                Console.WriteLine("La sauvegarde a échoué {0}", CM_Selected.Nom);
        }

        /// <summary>
        /// Every change in a question's time saves the whole CM immediately, without waiting for OK
        /// or Apply. An emptied box keeps the question's time.
        /// </summary>
        private void Time_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            IDIntegerUpDown update = sender as IDIntegerUpDown;
            Questions[update.ID - 1].Temp = update.Value ?? Questions[update.ID - 1].Temp;

            SaveAll();
        }

        /// <summary>
        /// The same padding as when a question is added. Lowering the subject count leaves the
        /// extra formulas in place. The count is written to the CM at once, as the question editor
        /// lists its subjects from it; an emptied box keeps the last count.
        /// </summary>
        private void NombreSujet_CM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Ignores the events raised while the constructor and LoadData fill the box.
            if (!chargementTermine)
                return;
            CM_Selected.Sujet = NombreSujet_CM.Value ?? CM_Selected.Sujet;

            foreach (Question quest in Questions)
            {
                // This compares against the box value itself; when the box is empty the comparison
                // with null is false, so no padding is done.
                while (quest.Content.Count < NombreSujet_CM.Value)
                {
                    quest.Content.Add(new FormuleFixe() { Sujet = quest.Content.Count });
                }

                while (quest.Corrections.Count < NombreSujet_CM.Value)
                {
                    quest.Corrections.Add(new FormuleFixe() { Sujet = quest.Corrections.Count });
                }
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            SaveAll();
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            SaveAll();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void textEditor_TextChanged(object sender, EventArgs e)
        {
            // Skips parsing while the editor is being filled, since LoadData runs the check itself
            // once it is done.
            if (!chargementTermine)
                return;

            CheckScript();
        }

        /// <summary>
        /// Parses the editor text with ScriptParser and shows the outcome in ScriptError: green
        /// when parsing returns, red when it throws. Path_CM is set to this CM's PathInfo before
        /// every parse. On failure, the exception message is shown only when the CM is scripted;
        /// otherwise a fixed notice is shown.
        /// </summary>
        private void CheckScript()
        {
            try
            {
                ScriptParser.Path_CM = CM_Selected.PathInfo;
                ScriptParser.TryParseCMScript(textEditor.Text, Correction_CM.IsChecked.Value);

                ScriptError.Foreground = new SolidColorBrush(Colors.Green);
                ScriptError.Text = "Le script semble valide";
            }
            catch (Exception exc)
            {
                // IsScripted is read from the CM, which Script_CM_Click updates as soon as the box
                // is clicked.
                if (CM_Selected.IsScripted)
                    ScriptError.Text = exc.Message;
                else
                    ScriptError.Text = "Le cm n'est pas lié à un script";

                ScriptError.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        private void ScriptHelp_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new window; only the latest one is remembered and closed with
            // this window.
            script_Help = new Script_Help();
            script_Help.Show();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (script_Help != null)
                script_Help.Close();

            // Every close, whether from OK, Cancel or the title bar, opens a new main window and
            // makes it the application's main window.
            MainWindow mw = new MainWindow();
            Application.Current.MainWindow = mw;
            mw.Show();
        }

        private void Script_CM_Click(object sender, RoutedEventArgs e)
        {
            // Written to the CM at once, before any save, so that CheckScript sees the new state.
            CM_Selected.IsScripted = Script_CM.IsChecked.Value;
            CheckScript();
        }
    }
}
