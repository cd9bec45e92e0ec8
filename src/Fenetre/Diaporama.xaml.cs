/*
 * Runs a full-screen slideshow for the selected CM: an optional countdown, one slide per question
 * split into one grid cell per subject, an end message, and optionally a correction table.
 * Window_Loaded sizes the name, subtitle and end text, then builds every slide hidden, either from
 * cm.Questions or, for a scripted CM, from ScriptParser. ScriptParser may leave building to
 * Start_Click, which first reads a chosen time or question count. Start_Click hides the cursor and
 * starts a 0.1 s loop that calls UpdateTick, which counts seconds and calls NextDiapo when the
 * step's duration in Timer is reached. QuestionActuel is the shared step index that NextDiapo
 * advances and Timer reads at offset 3, and Escape cancels the loop and closes the window.
 */
using CalculMental.Classe;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour Diaporama.xaml
    /// </summary>
    public partial class Diaporama : Window
    {
        /// <summary>
        /// One parser, reused by ParseFormula for the subtitle, every question formula and every
        /// correction formula.
        /// </summary>
        private WpfMath.TexFormulaParser formulaParser =
    new WpfMath.TexFormulaParser();
        /// <summary>
        /// Seconds each step lasts, indexed by QuestionActuel + 3 and filled by CreateDiapo;
        /// UpdateTick compares the elapsed seconds with it to decide when NextDiapo runs.
        /// </summary>
        private int[] Timer;
        private CM cm;
        /// <summary>
        /// Current step: -3 to -1 are the countdown slides, 0 to Count - 1 the questions, Count the
        /// end message and Count + 1 the final slide. The value -4 is the step before the first
        /// countdown slide, so Start_Click's first NextDiapo moves to -3; CreateDiapo sets it
        /// again.
        /// </summary>
        private int QuestionActuel = -4;
        /// <summary>
        /// Seconds spent on the current step, grown by TickLength on each tick and reset to 0 by
        /// NextDiapo. It counts ticks rather than clock time, so a step lasts at least its nominal
        /// length.
        /// </summary>
        private double secondtickCount = 0;
        /// <summary>
        /// Used both as the loop's delay and as the amount added per tick, so the counted seconds
        /// follow the tick rate.
        /// </summary>
        private double TickLength = 0.1;
        /// <summary>
        /// Shared by Window_KeyDown, which cancels it, and the loop started in Start_Click, which
        /// stops on it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private Random r = new Random();
        /// <summary>
        /// Primary screen size in WPF device-independent units; every font and cell size below is
        /// derived from these two values.
        /// </summary>
        private double SWidth = SystemParameters.PrimaryScreenWidth;
        private double SHeight = SystemParameters.PrimaryScreenHeight;
        /// <summary>
        /// Subject letters by index: subject 0 is A, subject 1 is B.
        /// </summary>
        private string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Two alternating cell backgrounds, picked by an index of 0 or 1.
        /// </summary>
        private Color[] Backgrounds = new Color[] { Color.FromRgb(180, 202, 210), Color.FromRgb(255, 255, 255) };
        /// <summary>
        /// One fill per subject index, for the subject names on the question slides and in the
        /// correction header.
        /// </summary>
        private Color[] ColorSujets = new Color[] { Color.FromRgb(186, 6, 72), Color.FromRgb(56, 137, 227), Color.FromRgb(71, 210, 64), Color.FromRgb(252, 253, 77) };

        public Diaporama()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnWindowLoaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The CM is read once here, and every later method uses this field.
            cm = XML_Data.CM_Selected;
            CreateSousTitre();
            // The end text is set now; NextDiapo shows it when the end step is reached.
            Diapo_End.Text = cm.MessageFin;
            FormattedText Pre_End = CreateFormattedText(cm.MessageFin, 20);
            // The end message is measured once at 20 pt, and the font is scaled so its width fills
            // the screen less 20 px. For example, a 400 px measurement on a 1920 px screen gives
            // 20 × 1900 / 400 = 95. It is clamped to between 20 and 300, as the subtitle, so an
            // empty message (0 px wide) still gives a size WPF accepts.
            int EndDiapo_FontSize = Math.Max(Math.Min((int)(20 * (SWidth - 20) / (Pre_End.Width - Pre_End.OverhangLeading)), 300), 20);
            Diapo_End.FontSize = EndDiapo_FontSize;

            // A scripted CM builds its questions through ScriptParser instead of reading
            // cm.Questions.
            if (!cm.IsScripted)
            {
                // Builds all slides now, hidden; nothing is shown until Start_Click calls
                // NextDiapo.
                CreateDiapo(cm.Questions);
            }
            else
            {
                // May return without building the slides when the script leaves the time or the
                // question count to choose; Start_Click builds them then.
                GetfromScript(cm.Script);
            }
        }

        /// <summary>
        /// Converts at 96 px and 72 pt per inch: 50 pt gives 66.67 px.
        /// </summary>
        public static double PointsToPixels(double points)
        {
            return points * (96.0 / 72.0);
        }

        public static double PixelsToPoints(double pixels)
        {
            // Inverse of PointsToPixels: 96 px gives 72 pt.
            return pixels * (72.0 / 96.0);
        }

        /// <summary>
        /// Créer un objet FormattedText personnalisé
        /// </summary>
        /// <param name="text"></param>
        /// <param name="Size"></param>
        /// <returns></returns>
        public FormattedText CreateFormattedText(string text, int Size)
        {
            Typeface font = new Typeface("Segoe UI");
            // Every caller here reads only Width, Height and OverhangLeading from it, to size text
            // in Segoe UI before the real element is created.
            FormattedText PreTexte = new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, font, Size, new SolidColorBrush(Colors.Black)) { TextAlignment = TextAlignment.Center };
            return PreTexte;
        }

        /// <summary>
        /// Créer le Titre et le sous-titre.
        /// </summary>
        private void CreateSousTitre()
        {
            // Start size for measuring a plain-text subtitle; the final size is scaled from it.
            int DefaultSousTitre_FontSize = 50;
            // The subtitle may take 90 % of the screen width.
            double w = SWidth * 0.9;
            //Titre
            Titre.Text = cm.Nom;

            // A subtitle beginning with the nine characters "#Formule " is LaTeX; Substring(9)
            // strips that prefix before measuring and display.
            if (cm.SousTitre.StartsWith("#Formule "))
            {
                WpfMath.TexFormula formula = ParseFormula(cm.SousTitre.Substring(9));
                WpfMath.TexRenderer renderer =
                formula?.GetRenderer(WpfMath.TexStyle.Display, 20, "Arial");
                // The subtitle formula is rendered at size 20 to measure it, then scaled to 90 %
                // of the screen width or a third of its height less 20 px, whichever is smaller.
                // A formula that does not parse (its message is shown) keeps size 20.
                double Scale = renderer == null ? 1 : Math.Min(w / renderer.RenderSize.Width, ((SHeight / 3) - 20) / renderer.RenderSize.Height);

                // Unlike the text branch there is no lower bound of 20 here, so a very wide or
                // tall formula can get a size below 20.
                int SousTitle_FontSize = Math.Min((int)(20 * Scale), 300);//Ratio de convertion en fonction des pixels de l'écran

                Console.WriteLine(Scale);

                // The computed size goes to the control's Scale property, as for every formula in
                // this window.
                Sous_Titre_Formule.Scale = SousTitle_FontSize;
                Sous_Titre_Formule.Formula = cm.SousTitre.Substring(9);

                Sous_Titre_Formule.Visibility = Visibility.Visible;
                Sous_Titre.Visibility = Visibility.Hidden;
            }
            else
            {
                FormattedText PreSousTitre = CreateFormattedText(cm.SousTitre, DefaultSousTitre_FontSize);
                // Measured at 50, then scaled to fit 90 % of the width and a third of the height.
                // On a 1920 × 1080 screen, a 1000 × 67 px measurement gives min(1728 / 1000, 360 /
                // 67) = 1.728, so size 86; the next line clamps it to 20 to 300.
                double Scale = Math.Min(w / (PreSousTitre.Width - PreSousTitre.OverhangLeading), (SHeight / 3) / PreSousTitre.Height);
                int SousTitle_FontSize = Math.Max(Math.Min((int)(DefaultSousTitre_FontSize * Scale), 300),20);//Ratio de convertion en fonction des pixels de l'écran

                Sous_Titre.Text = cm.SousTitre;
                Sous_Titre.FontSize = SousTitle_FontSize;

                Sous_Titre_Formule.Visibility = Visibility.Hidden;
                Sous_Titre.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// créer les sujet
        /// </summary>
        /// <param name="Questions"></param>
        private void CreateDiapo(List<Question> Questions)
        {
            // Number of subjects; each question holds one content entry per subject index.
            int nb_Sujet = cm.Sujet;
            if (cm.Décompte)
            {
                // With the countdown, the first NextDiapo goes to -3, which shows Diapo_3, then
                // Diapo_2 and Diapo_1 follow.
                QuestionActuel = -4;
            } else
            {
                // Without it, the first NextDiapo goes straight to question 0, and Timer[0] to
                // Timer[2] are never read.
                QuestionActuel = -1;
            }
            
            // Five more slots than questions: three countdown steps, the end message and the final
            // step. With two 10 s questions the array is [1, 1, 1, 10, 10, 3, -1]: steps -3 to -1
            // read indices 0 to 2, questions 0 and 1 read 3 and 4, the end message (step 2) reads
            // 5, and step 3 is the final one.
            Timer = new int[Questions.Count + 5];
                // The end message stays 3 s before the final step.
                Timer[Timer.Length - 2] = 3;
                // This is the last step, reached at QuestionActuel == Timer.Length - 4: the
                // correction slide, or the end message again without correction. UpdateTick never
                // advances past this index.
                Timer[Timer.Length - 1] = -1; //variable fin
                // Each countdown slide lasts one second; UpdateTick also ends any negative step at
                // one second whatever these hold.
                Timer[0] = 1; //Diapo temps 3
                Timer[1] = 1; //Diapo temps 2s
                Timer[2] = 1; //Diapo temps 1s
            
                // Question i's duration goes to index 3 + i, matching QuestionActuel + 3. A
                // duration of 0 matches on the first tick after NextDiapo, so such a question
                // shows for one tick only.
                for (int i = 0; i < Questions.Count; i++)
                    Timer[3 + i] = Questions[i].Temp;

            int nb_Ligne;
            int nb_Colonne;

            // Rows start at floor(sqrt(n)) + 1 and drop until they divide n exactly, so every cell
            // is filled: 4 subjects give 2 rows of 2, 3 give 1 row of 3, 2 give 2 rows of 1, 6
            // give 3 rows of 2 and 8 give 2 rows of 4.
            nb_Ligne = (int)Math.Sqrt(nb_Sujet) + 1;
            while (nb_Sujet % nb_Ligne != 0) nb_Ligne--;
            nb_Colonne = nb_Sujet / nb_Ligne;

            //Nettoyage des "case" de la grille.
            Découpage_Ecran.ColumnDefinitions.Clear();
            // Only the row and column definitions are reset here; the subject grids are then added
            // as children.
            Découpage_Ecran.RowDefinitions.Clear();
            int Question_FontSize = 20;
            int Formule_FontSize = 20;

            // A cell is one row's share of the screen height; question content gets 70 % of it,
            // and its width budget is 90 % of a column.
            double Height = (SHeight) / nb_Ligne;
            double MaxHeight = 0.7 * Height;
            double Width = SWidth / nb_Colonne * 0.9;
            //En fonction des besoin de taille, calculer la taille du texte (et des formules si possible)

            Question_FontSize = (int)Math.Ceiling(PixelsToPoints(Height * 0.12));

            // Header sizes use 7 % of the screen height in pixels, converted to points and rounded
            // up: on a 1080 px screen, 75.6 px becomes 56.7 and then 57. Question_FontSize above
            // uses 12 % of a cell's height the same way.
            Question_Txt.FontSize = (int)Math.Ceiling(PixelsToPoints(SHeight * 0.07));
            Question_Number.FontSize = (int)Math.Ceiling(PixelsToPoints(SHeight * 0.07));
            Question_TimeTxt.FontSize = (int)Math.Ceiling(PixelsToPoints(SHeight * 0.07));
            // Number shown before the first question; NextDiapo overwrites it with QuestionActuel
            // + 1.
            Question_Number.Text = "1";

            for (int Col = 0; Col < nb_Colonne; Col++)
            {
                Découpage_Ecran.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int Row = 0; Row < nb_Ligne; Row++)
            {
                Découpage_Ecran.RowDefinitions.Add(new RowDefinition());
            }

            //Création de chaqu'un des sujets
            for (int sujet = 0; sujet < nb_Sujet; sujet++)
            {
                
                //placement en colonne et ligne
                int x = sujet % nb_Colonne;
                // Row-major placement: with 4 columns, subject 5 goes to column 1 of row 1.
                int y = sujet / nb_Colonne;

                //Pour a ligne décalée.
                int Decalage = (nb_Colonne % 2 == 0 ? y : 0);//décalage de colonne si le nombre de colonnes est pair (voir exemple 4x2)
                // With an even column count each row's pattern shifts by one so the colours form a
                // checkerboard: with 4 × 2, row 0 gives 0, 1, 0, 1 and row 1 (subjects 4 to 7,
                // shifted by 1) gives 1, 0, 1, 0. With an odd count, subject % 2 already
                // alternates between rows.
                int Color_ID = (sujet - Decalage) % 2;//Bleu clair/Bleu foncé en alternance

                //Diapo de base
                Grid Diapo = new Grid() { Visibility = Visibility.Hidden, Background = new SolidColorBrush(Backgrounds[Color_ID]) };

                //mise en place des lignes de la grille
                Diapo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // L'entête du sujet ABC
                Diapo.RowDefinitions.Add(new RowDefinition()); //Le contenue du sujet ABC
                Diapo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                //placement du diapo dans la grille
                Diapo.SetValue(Grid.ColumnProperty, x);
                Diapo.SetValue(Grid.RowProperty, y);

                // Ajout du sujet a entête.
                Custom_Object.TextPath Sujet_Nom = new Custom_Object.TextPath() { Text = "SUJET " + alphabet[sujet], FontSize = PixelsToPoints(0.15 * Height), Fill = new SolidColorBrush(ColorSujets[sujet]), Stroke = new SolidColorBrush(Colors.Black), FontFamily = new FontFamily("Myriad Pro"), FontWeight = FontWeights.Bold, StrokeThickness = 1.5 };
                // The header text is 15 % of the cell height converted to points, filled with the
                // subject's colour and outlined in black.
                Sujet_Nom.SetValue(Grid.RowProperty, 0);

                // Hidden rather than collapsed, so with one subject the header still keeps its
                // height in the Auto row.
                if (nb_Sujet == 1) Sujet_Nom.Visibility = Visibility.Hidden;

                Diapo.Children.Add(Sujet_Nom);

                // Each subject grid holds one QuestionGrid per question, all hidden; NextDiapo
                // shows only the one whose Question_ID equals QuestionActuel.
                for (int j = 0; j < Questions.Count; j++)
                {
                    //Ajout de la question dans le diapo
                    Custom_Object.QuestionGrid Question = new Custom_Object.QuestionGrid() { Question_ID = j, Visibility = Visibility.Hidden };

                    Question.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // texte de la question
                    Question.RowDefinitions.Add(new RowDefinition()); //Element de la question

                    // Content is chosen by the runtime type of this subject's entry; an entry of
                    // none of the three types leaves the question grid empty.
                    if (Questions[j].Content[sujet] is FormuleFixe)
                    {
                        FormuleFixe fix = Questions[j].Content[sujet] as FormuleFixe;
                        FormattedText Test_Normal_Size = CreateFormattedText(fix.Texte_Question, Question_FontSize);
                        // The question text can only shrink: its size is scaled by cell width over
                        // measured width, capped at 1. For example, 1000 px measured at 49 in an
                        // 864 px cell gives 49 × 0.864 = 42.
                        int Test_Question_Size = (int)(Question_FontSize * Math.Min((Width / (Test_Normal_Size.Width - Test_Normal_Size.OverhangLeading)), 1));
                        // Measured again at the chosen size, so its real height is taken out of
                        // the formula's height budget.
                        Test_Normal_Size = CreateFormattedText(fix.Texte_Question, Test_Question_Size);
                        WpfMath.TexFormula formula = ParseFormula(fix.Latex_Content);

                        WpfMath.TexRenderer renderer =
                        formula?.GetRenderer(WpfMath.TexStyle.Display, Formule_FontSize, "Arial");
                        // The formula is rendered once at size 20 to measure it. The scale fits it
                        // both to the cell width and to the height left after the question text.
                        // The result is capped at 300. A formula that does not parse keeps size 20.
                        double Scale = renderer == null ? 1 : Math.Min(Width / renderer.RenderSize.Width, (MaxHeight - Test_Normal_Size.Height) / renderer.RenderSize.Height);
                        // There is no lower bound here, so a formula that fits badly can end up
                        // with a size below 20.
                        int FormulaFont_Size = Math.Min((int)(Formule_FontSize * Scale), 300);//Ratio de convertion en fonction des pixels de l'écran

                        //Texte de la question
                        TextBlock TxtBlc_FixProp = new TextBlock() { Text = fix.Texte_Question, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 10), FontSize = Test_Question_Size };
                        TxtBlc_FixProp.SetValue(Grid.RowProperty, 0);

                        //Formule LaTeX
                        WpfMath.Controls.FormulaControl Latex_Formula = new WpfMath.Controls.FormulaControl() { Formula = fix.Latex_Content, Scale = FormulaFont_Size, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, SnapsToDevicePixels = true };
                        Latex_Formula.SetValue(Grid.RowProperty, 1);

                        //Ajout dans la question.
                        Question.Children.Add(TxtBlc_FixProp);
                        Question.Children.Add(Latex_Formula);
                    }
                    else if (Questions[j].Content[sujet] is ImageFixe)
                    {
                        ImageFixe fix = Questions[j].Content[sujet] as ImageFixe;
                        FormattedText Test_Normal_Size = CreateFormattedText(fix.Texte_Question, Question_FontSize);
                        // Same shrink-only sizing as for a formula; the text is not measured
                        // again, because the image's size comes from the layout, not from a
                        // computed budget.
                        int Test_Question_Size = (int)(Question_FontSize * Math.Min((Width / (Test_Normal_Size.Width - Test_Normal_Size.OverhangLeading)), 1));

                        //Texte de la question
                        TextBlock TxtBlc_FixProp = new TextBlock() { Text = fix.Texte_Question, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 10), FontSize = Test_Question_Size };
                        TxtBlc_FixProp.SetValue(Grid.RowProperty, 0);

                        // The image path is built from the folder of the running assembly, not
                        // from the current directory.
                        string PathSource1 = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // The image path is resolved next to the executable, under Path_Base, the
                        // CM name and then an Image folder, as for correction images.
                        string fullpath = String.Format("{0}\\{1}\\{2}\\Image\\{3}", PathSource1, cm.Path_Base, cm.Nom, fix.Name);

                        Image Img_Fix = new Image() { Source = new BitmapImage(new Uri(fullpath)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Stretch, SnapsToDevicePixels = true };
                        Img_Fix.SetValue(Grid.RowProperty, 1);

                        Question.Children.Add(TxtBlc_FixProp);
                        Question.Children.Add(Img_Fix);
                    }
                    else if (Questions[j].Content[sujet] is TexteFixe)
                    {
                        TexteFixe fix = Questions[j].Content[sujet] as TexteFixe;
                        FormattedText Test_Normal_Size = CreateFormattedText(fix.Texte_Question, Question_FontSize);
                        int Test_Question_Size = (int)(Question_FontSize * Math.Min((Width / (Test_Normal_Size.Width - Test_Normal_Size.OverhangLeading)), 1));
                        Test_Normal_Size = CreateFormattedText(fix.Texte_Question, Test_Question_Size);
                        // The fixed text is measured at the base question size; unlike the
                        // question text its scale may exceed 1, so short text grows to fill the
                        // cell.
                        FormattedText Test_Normal_Size_2 = CreateFormattedText(fix.Texte, Question_FontSize);
                        double Scale = Math.Min((Width / Test_Normal_Size_2.Width), (MaxHeight - Test_Normal_Size.Height) / Test_Normal_Size_2.Height);
                        // Clamped to 1 to 300. For example, an 864 px cell, a 312 px height budget
                        // and text measured at 200 × 60 give min(4.32, 5.2) = 4.32, so size 49 ×
                        // 4.32 = 211.
                        int TextFix_Size = Math.Max(Math.Min((int)(Question_FontSize * Scale), 300),1);//Ratio de convertion en fonction des pixels de l'écran
                        Console.WriteLine(fix.Texte);
                        //Texte de la question
                        TextBlock TxtBlc_FixProp = new TextBlock() { Text = fix.Texte_Question, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 10), FontSize = Test_Question_Size };
                        TxtBlc_FixProp.SetValue(Grid.RowProperty, 0);

                        TextBlock TxtBlc_Fix = new TextBlock() { Text = fix.Texte, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 10), FontSize = TextFix_Size };
                        TxtBlc_Fix.SetValue(Grid.RowProperty, 1);

                        //Ajout dans la question.
                        Question.Children.Add(TxtBlc_FixProp);
                        Question.Children.Add(TxtBlc_Fix);
                    }

                    // Every question grid sits in the content row, under the subject header.
                    Question.SetValue(Grid.RowProperty, 1);

                    Diapo.Children.Add(Question);
                }

                Découpage_Ecran.Children.Add(Diapo);
            }

            // The correction table is built only when the CM asks for it, after all question
            // slides exist.
            if (cm.Correction) CreateDiapoCorrection(Questions);
        }

        private void CreateDiapoCorrection(List<Question> Questions)
        {
            int nb_Sujet = cm.Sujet;
            //Nettoyage des "case" de la grille.
            Diapo_Correction.ColumnDefinitions.Clear();
            Diapo_Correction.RowDefinitions.Clear();
            // Size of the subject letters and question labels; 20 is the base size for measuring
            // answers.
            int Sujet_FontSize = 50;
            int Question_FontSize = 20;

            // At most five questions are stacked in a column block; more questions open further
            // blocks to the right.
            int nbr_Question_par_pages = 5;
            // Two header rows come first: row 0 sized to content and row 1 for the subject
            // letters.
            int nb_Ligne = Math.Min(Questions.Count, nbr_Question_par_pages) + 2;
            // Each block takes Sujet + 2 columns: the question label, one per subject and a
            // spacer. For 7 questions and 2 subjects that is 2 blocks of 4, so 8 columns, and 7
            // rows.
            int nb_Col = (int)Math.Ceiling((double)Questions.Count / nbr_Question_par_pages) * (cm.Sujet + 2);

            // Each question row gets the screen height less 1.5 times the letter size in pixels
            // and 20 px, shared out: at 1080 px with 5 rows, (1080 - 100 - 20) / 5 = 192 px.
            double hauteurQuestion = (SHeight - PointsToPixels(Sujet_FontSize) * 1.5 - 20) / (nb_Ligne - 2);
            // Width budget for each answer; with one subject and one block there are 3 columns, so
            // 960 px on a 1920 px screen.
            double largeurColonne = SWidth / (nb_Col - 1);
            //Création des colonnes
            for (int colum = 0; colum < nb_Col; colum++)
            {
                // The label and spacer columns of each block are sized to content, at least 5 px;
                // subject columns share the rest equally.
                if ((colum % (cm.Sujet + 2) == 0) || (colum % (cm.Sujet + 2)) == cm.Sujet + 1)
                    Diapo_Correction.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, MinWidth = 5 });
                else
                    Diapo_Correction.ColumnDefinitions.Add(new ColumnDefinition());
            }
            //Création des lignes
            for (int row = 0; row < nb_Ligne; row++)
            {
                Diapo_Correction.RowDefinitions.Add(new RowDefinition());
            }
            Diapo_Correction.RowDefinitions[0].Height = GridLength.Auto;
            // Row 1 is as tall as the subject letter size in pixels.
            Diapo_Correction.RowDefinitions[1].Height = new GridLength(PointsToPixels(Sujet_FontSize));

            //Création des Sujet
            for (int sujet = 0; sujet < nb_Sujet; sujet++)
            {
                // The subject header is repeated in every block: block b's subject s sits at
                // column 1 + s + b × (Sujet + 2).
                for (int positionage = 0; positionage < (nb_Col/(cm.Sujet+2)); positionage++)
                {
                    Rectangle bloc = new Rectangle() { Margin = new Thickness(0), Fill = new SolidColorBrush(Backgrounds[sujet % 2]), Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 1 };
                    bloc.SetValue(Grid.RowProperty, 1);
                    bloc.SetValue(Grid.ColumnProperty, 1 + sujet + (positionage * (cm.Sujet + 2)));
                    Diapo_Correction.Children.Add(bloc);

                    Custom_Object.TextPath Sujet_Nom = new Custom_Object.TextPath() { Text = alphabet[sujet].ToString(), FontSize = Sujet_FontSize, Fill = new SolidColorBrush(ColorSujets[sujet]), Stroke = new SolidColorBrush(Colors.Black), FontFamily = new FontFamily("Myriad Pro"), HorizontalAlignment = HorizontalAlignment.Center, FontWeight = FontWeights.Bold, StrokeThickness = 1.5 };
                    Sujet_Nom.SetValue(Grid.RowProperty, 1);
                    Sujet_Nom.SetValue(Grid.ColumnProperty, 1 + sujet + (positionage * (cm.Sujet + 2)));
                    // With one subject no letter is added, and the header rows are collapsed
                    // below.
                    if (!(cm.Sujet == 1)) Diapo_Correction.Children.Add(Sujet_Nom);
                }
            }

            // Both header rows get height 0, which also hides the rectangles already placed in row
            // 1.
            if (cm.Sujet == 1) { Diapo_Correction.RowDefinitions[0].Height = new GridLength(0); Diapo_Correction.RowDefinitions[1].Height = new GridLength(0); }

            for (int question = 0; question < Questions.Count; question++)
            {
                // Start column of the question's block and its row: for question index 6 with 2
                // subjects, p = (6 / 5) × 4 = 4 and the row is 6 % 5 + 2 = 3, so the label goes in
                // column 4 and its answers in columns 5 and 6.
                int p = (((question) / (nb_Ligne - 2)) * (cm.Sujet+2));
                int target_row = (question % (nb_Ligne - 2)) + 2; //+2 du a la premiere ligne de presentation des sujets
                //Gestion du nom de question
                TextBlock Question = new TextBlock() { Text = "Q" + (question + 1), FontSize= Sujet_FontSize, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
                Question.SetValue(Grid.RowProperty, target_row);
                Question.SetValue(Grid.ColumnProperty, p);

                Diapo_Correction.Children.Add(Question);

                // Subjects are counted from 1 here, so Corrections[sujet - 1] is the answer and p
                // + sujet its column.
                for (int sujet = 1; sujet <= nb_Sujet; sujet++)
                {
                    // Backgrounds alternate by subject column only, matching the header
                    // rectangles.
                    Rectangle bloc = new Rectangle() { Margin = new Thickness(0), Fill = new SolidColorBrush(Backgrounds[(sujet - 1) % 2]), Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 1 };
                    bloc.SetValue(Grid.RowProperty, target_row);
                    bloc.SetValue(Grid.ColumnProperty, p + sujet);
                    Diapo_Correction.Children.Add(bloc);

                    // Answers are chosen by runtime type as on the question slides; any other type
                    // leaves only the background rectangle.
                    if (Questions[question].Corrections[sujet-1] is FormuleFixe)
                    {
                        FormuleFixe fix = Questions[question].Corrections[sujet-1] as FormuleFixe;
                        WpfMath.TexFormula formula = ParseFormula(fix.Latex_Content);

                        WpfMath.TexRenderer renderer =
                        formula?.GetRenderer(WpfMath.TexStyle.Display, Question_FontSize, "Arial");

                        // A formula that does not parse keeps size 20.
                        double Scale = renderer == null ? 1 : Math.Min(largeurColonne / renderer.RenderSize.Width, (hauteurQuestion - 14) / renderer.RenderSize.Height);
                        // Fitted to the column width and to the row height less 14 px, with
                        // neither the 300 cap nor any lower bound.
                        int FormulaFont_Size = (int)(Question_FontSize * Scale);
                        WpfMath.Controls.FormulaControl Latex_Formula = new WpfMath.Controls.FormulaControl() { Formula = fix.Latex_Content, Scale = FormulaFont_Size, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, SnapsToDevicePixels = true };
                        Latex_Formula.SetValue(Grid.RowProperty, target_row);
                        Latex_Formula.SetValue(Grid.ColumnProperty, p + sujet);
                        Diapo_Correction.Children.Add(Latex_Formula);
                    }else if (Questions[question].Corrections[sujet-1] is ImageFixe)
                    {
                        ImageFixe fix = Questions[question].Corrections[sujet-1] as ImageFixe;

                        string PathSource1 = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        // Resolved with the same path rule as the question images.
                        string fullpath = String.Format("{0}\\{1}\\{2}\\Image\\{3}", PathSource1, cm.Path_Base, cm.Nom, fix.Name);

                        Image Img_Fix = new Image() { Source = new BitmapImage(new Uri(fullpath)), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Stretch, SnapsToDevicePixels = true };
                        Img_Fix.SetValue(Grid.RowProperty, target_row);
                        Img_Fix.SetValue(Grid.ColumnProperty, p + sujet);
                        Diapo_Correction.Children.Add(Img_Fix);
                    }
                    else if (Questions[question].Corrections[sujet-1] is TexteFixe)
                    {
                        TexteFixe fix = Questions[question].Corrections[sujet-1] as TexteFixe;
                        FormattedText Pre_Texte = CreateFormattedText(fix.Texte, Question_FontSize);
                        // Text answers are measured at 20 and fitted to the same budget; the scale
                        // may exceed 1, and the next line keeps the size at least 1.
                        double Scale = Math.Min((largeurColonne / Pre_Texte.Width), (hauteurQuestion - 14) / Pre_Texte.Height);
                        int TextFix_Size = Math.Max((int)(Question_FontSize * Scale), 1);

                        TextBlock TxtBlc_Fix = new TextBlock() { Text = fix.Texte, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 10), FontSize = TextFix_Size };
                        TxtBlc_Fix.SetValue(Grid.RowProperty, target_row);
                        TxtBlc_Fix.SetValue(Grid.ColumnProperty, p + sujet);
                        Diapo_Correction.Children.Add(TxtBlc_Fix);
                    }
                }
            }
        }

        /// <summary>
        /// handler des fonctions de secour pour les computerscript
        /// </summary>
        /// <param name="script"></param>
        private void GetfromScript(string script)
        {
            try
            {
                // ScriptParser is static: the CM path and the parsed state stay on it and are read
                // again in Start_Click.
                ScriptParser.Path_CM = cm.PathInfo;
                ScriptParser.TryParseCMScript(script, false);

                // When the script leaves the time, the count or both to choose, the matching
                // inputs are shown and building waits for Start_Click, which copies their values
                // into ScriptParser.
                if (ScriptParser.Tps_Auto && ScriptParser.Nbr_Auto)
                {
                    AutoTime.Visibility = Visibility.Visible;
                    AutoQuestion.Visibility = Visibility.Visible;
                    return;
                }
                else if (ScriptParser.Nbr_Auto)
                {
                    AutoQuestion.Visibility = Visibility.Visible;
                    return;
                }
                else if (ScriptParser.Tps_Auto)
                {
                    AutoTime.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    // Otherwise questions are generated now, with the CM's correction flag passed
                    // on.
                    ScriptParser.CreateQuestions(cm.Correction);
                }
            }
            catch (Exception e)
            {
                // Any exception while parsing or generating is shown and the window closes; the
                // return skips CreateDiapo.
                MessageBox.Show("Une erreur est survenue avec la detection du script : " + e.Message, "Erreur de script", MessageBoxButton.OK, MessageBoxImage.Hand);
                Close();
                return;
            }


            // Reached only when nothing was left to choose, so every slide exists before Start is
            // clicked.
            CreateDiapo(ScriptParser.QuestionList);
        }

        private WpfMath.TexFormula ParseFormula(string input)
        {
            // After showing the message, this returns null when the input cannot be parsed; the
            // callers then skip the measurement.
            WpfMath.TexFormula formula = null;
            try
            {
                formula =
                formulaParser.Parse(input);
            }
            catch (Exception e)
            {
                // Each formula that fails shows its own message box while the slides are built.
                MessageBox.Show(
                "An error occurred while parsing the given input:" +
                Environment.NewLine + Environment.NewLine + e.Message,
                "WPF-Math Example", MessageBoxButton.OK,
                MessageBoxImage.Hand);
            }
            return formula;
        }

        /// <summary>
        /// Quitter la fenetre avec échap.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Start_Click hides the cursor for the whole show, so it is restored before
                // closing.
                Mouse.OverrideCursor = Cursors.Arrow;
                // Stops the tick loop so UpdateTick no longer runs once the window closes.
                this.cancellationTokenSource.Cancel();
                this.Close();
            }
        }

        /// <summary>
        /// handleur d'avancée de fenetre des fenetre.
        /// </summary>
        private void NextDiapo()
        {
            // Each step starts its count at 0, so UpdateTick times it from this call.
            secondtickCount = 0;
            QuestionActuel += 1;
            Console.WriteLine("Diapo actuel : {0}", QuestionActuel);
            //Masquer tous les diapos
            Diapo_1.Visibility = Visibility.Hidden;
            Diapo_2.Visibility = Visibility.Hidden;
            Diapo_3.Visibility = Visibility.Hidden;
            Diapo_End.Visibility = Visibility.Hidden;
            // Countdown panels by step: -3 shows Diapo_3, -2 Diapo_2, -1 Diapo_1. All four single
            // panels are hidden first, so at most one is visible.
            if (QuestionActuel == -3) Diapo_3.Visibility = Visibility.Visible;
            else if (QuestionActuel == -2) Diapo_2.Visibility = Visibility.Visible;
            else if (QuestionActuel == -1) Diapo_1.Visibility = Visibility.Visible;
            else if (QuestionActuel >= 0 && QuestionActuel < Timer.Length - 5)
            {
                // Timer.Length - 5 is the question count, so this branch covers questions 0 to
                // Count - 1. The time indicator follows IndicateurTemps, 0 for text, 1 for bar and
                // 2 for circle, and none shows unless VisibilitéTemps is set.
                Question_Txt.Visibility = Visibility.Visible;
                Question_Number.Visibility = Visibility.Visible;
                //affichage de l'indicateur de temps, si "Afficher le temps" est coché
                if (cm.VisibilitéTemps && cm.IndicateurTemps == 0) Question_TimeTxt.Visibility = Visibility.Visible;
                if (cm.VisibilitéTemps && cm.IndicateurTemps == 1) Question_TimeBarre.Visibility = Visibility.Visible;
                if (cm.VisibilitéTemps && cm.IndicateurTemps == 2) Question_TimeCircle.Visibility = Visibility.Visible;

                // Shown 1-based: step 0 is question 1.
                Question_Number.Text = (QuestionActuel + 1).ToString();
                //affichage des diapo
                foreach (Grid sujets in Découpage_Ecran.Children.OfType<Grid>())
                {
                    sujets.Visibility = Visibility.Visible;
                    foreach (Custom_Object.QuestionGrid questions in sujets.Children.OfType<Custom_Object.QuestionGrid>())
                    {
                        // Every subject grid shows the same question index at once.
                        if (questions.Question_ID == QuestionActuel) questions.Visibility = Visibility.Visible;
                        else questions.Visibility = Visibility.Hidden;
                    }
                }
            }
            else if (QuestionActuel == Timer.Length - 5 || (QuestionActuel == Timer.Length - 4 && !cm.Correction))
            {
                // Step Count shows the end message, and step Count + 1 shows it again when there
                // is no correction; both hide the question header, every time indicator and every
                // subject grid.
                Diapo_End.Visibility = Visibility.Visible;
                Question_Txt.Visibility = Visibility.Hidden;
                Question_Number.Visibility = Visibility.Hidden;
                Question_TimeBarre.Visibility = Visibility.Hidden;
                Question_TimeCircle.Visibility = Visibility.Hidden;
                Question_TimeTxt.Visibility = Visibility.Hidden;
                foreach (Grid sujets in Découpage_Ecran.Children.OfType<Grid>())
                {
                    sujets.Visibility = Visibility.Hidden;
                    foreach (Custom_Object.QuestionGrid questions in sujets.Children.OfType<Custom_Object.QuestionGrid>())
                    {
                        questions.Visibility = Visibility.Hidden;
                    }
                }
            } else if (cm.Correction)
            {
                Console.WriteLine("TEST");
                // Step Count + 1 with a correction shows the table from CreateDiapoCorrection;
                // UpdateTick never moves past this step, so it stays until Escape.
                Diapo_End.Visibility = Visibility.Hidden;
                Diapo_Correction.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Mise a jour de la barre d'info/d'actualisation.
        /// </summary>
        private void UpdateTick()
        {
            // Called once per loop pass; it adds one tick's worth of seconds.
            secondtickCount += TickLength;

            // The (int) cast truncates, so a step ends on the first tick whose total reaches its
            // whole-second duration. Negative steps end at 1 s. Step Timer.Length - 4 is left out,
            // so the show stops there.
            if (QuestionActuel < 0 && (int)secondtickCount == 1)
                NextDiapo();
            else if (QuestionActuel != Timer.Length - 4 && (int)secondtickCount == Timer[QuestionActuel + 3])
                NextDiapo();

            //Mise a jour de la barre d'info.
            if (QuestionActuel >= 0 && (QuestionActuel != Timer.Length - 4))
            {
                // Fraction of the step used, capped at 1; Max(…, 1) avoids dividing by zero for a
                // 0 s step. For a 10 s question at 2.5 s it is 0.25. This also runs during the end
                // message, with its 3 s, while the indicators are hidden.
                double percentage = Math.Min(secondtickCount / Math.Max(Timer[QuestionActuel + 3], 1), 1);
                // Green at the start of a step, through yellow, to red at the end.
                Brush Color = new SolidColorBrush(MakeColor(percentage));

                //Indicateur de temps (barre)
                Question_TimeBarre.Width = (SWidth/ 2.1) * (1 - percentage);
                // The bar above starts at the screen width over 2.1 and shrinks: at 0.25 on a 1920
                // px screen it is 914 × 0.75 ≈ 686 px. The text below shows whole seconds left: 10
                // - floor(2.5) gives "8 s".
                Question_TimeBarre.Fill = Color;

                //indicateur de temps (texte)
                Question_TimeTxt.Text = ((Timer[QuestionActuel + 3] - Math.Floor(secondtickCount)).ToString() + " s");

                //Indicateur de temps (cercle)
                double angle = (3.0/2) * Math.PI - (2 * Math.PI) * percentage;
                // End point of the wedge on a 20 px circle centred at (20, 20). With y growing
                // downwards, the angle 3π/2 is the top, and it falls by 2π over the step: at 0.25
                // it is π, the left point (0, 20).
                Point arc = new Point(20 + 20 * Math.Cos(angle), 20 + 20 * Math.Sin(angle));

                // The wedge runs from the centre up to the top, counter-clockwise along the arc to
                // that point and back, so the filled part grows over time; IsLargeArc is needed
                // past half.
                if (!(percentage == 1)) {
                    PathFigure pathFigure = new PathFigure()
                    {
                        StartPoint = new Point(20, 20),
                        Segments = new PathSegmentCollection() {
                            new LineSegment() { Point = new Point(20, 0) },
                            new ArcSegment() {
                                Point = arc,
                                Size = new Size(20, 20),
                                IsLargeArc = (percentage > 0.5),
                                SweepDirection = SweepDirection.Counterclockwise },
                            new LineSegment() { Point = new Point(20, 20) }
                        }
                    };
                    PathGeometry geom = new PathGeometry() { Figures = new PathFigureCollection() { pathFigure } };

                    Question_TimeCircle.Data = geom;
                    Question_TimeCircle.Fill = Color;
                } else {
                    // At 1 the arc would start and end on the same point, so a full circle is
                    // drawn instead.
                    EllipseGeometry geom = new EllipseGeometry() { Center = new Point(20, 20), RadiusX = 20, RadiusY = 20 };
                    Question_TimeCircle.Data = geom;
                    Question_TimeCircle.Fill = Color;
                }
            }
        }



        /// <summary>
        /// Démarrage.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // Hides the panel shown before the start.
            Diapo_0.Visibility = Visibility.Hidden;
            // These branches apply only to a scripted CM whose building GetfromScript deferred.
            // Otherwise the slides already exist from Window_Loaded; ScriptParser's flags keep the
            // last script parsed anywhere, so they are not read for a CM without a script.
            if (cm.IsScripted && ScriptParser.Nbr_Auto && ScriptParser.Tps_Auto)
            {
                // The chosen values are copied into ScriptParser before the questions are
                // generated, and all slides are then built here.
                ScriptParser.Tps_Question = (int)AutoTime_Get.Value;
                ScriptParser.Nbr_Question = (int)AutoQuestion_Get.Value;

                try
                {
                    ScriptParser.CreateQuestions(cm.Correction);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Une erreur est survenue avec la detection du script : " + ex.Message, "Erreur de script", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Close();
                    return;
                }

                CreateDiapo(ScriptParser.QuestionList);
            } else if (cm.IsScripted && ScriptParser.Nbr_Auto)
            {
                ScriptParser.Nbr_Question = (int)AutoQuestion_Get.Value;

                try
                {
                    ScriptParser.CreateQuestions(cm.Correction);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Une erreur est survenue avec la detection du script : " + ex.Message, "Erreur de script", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Close();
                    return;
                }

                CreateDiapo(ScriptParser.QuestionList);
            } else if (cm.IsScripted && ScriptParser.Tps_Auto)
            {
                ScriptParser.Tps_Question = (int)AutoTime_Get.Value;

                try
                {
                    ScriptParser.CreateQuestions(cm.Correction);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Une erreur est survenue avec la detection du script : " + ex.Message, "Erreur de script", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Close();
                    return;
                }

                CreateDiapo(ScriptParser.QuestionList);
            }


            // The cursor stays hidden until Escape restores it.
            Mouse.OverrideCursor = Cursors.None;
            // Shows the first step at once: -3 with the countdown, question 0 without.
            NextDiapo();

            TimeSpan IntervalBetweenTicks = TimeSpan.Zero;
            TimeSpan TimeBetweenTicks = TimeSpan.FromSeconds(TickLength);
            // The task is discarded, not awaited. With a zero due time the loop calls UpdateTick
            // at once, then after each 0.1 s delay; the awaits resume on the UI thread, so
            // UpdateTick can change the controls. Cancelling makes Task.Delay throw, which ends
            // the loop.
            _ = RunPeriodicAsync(UpdateTick, IntervalBetweenTicks, TimeBetweenTicks, cancellationTokenSource.Token);
        }

        /// <summary>
        /// fonction d'horloges des fenetre de dialogue asynchrone.
        /// </summary>
        /// <param name="onTick"></param>
        /// <param name="dueTime"></param>
        /// <param name="interval"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private static async Task RunPeriodicAsync(Action onTick, TimeSpan dueTime, TimeSpan interval, CancellationToken token)
        {
            // Initial wait time before we begin the periodic loop.
            if (dueTime > TimeSpan.Zero)
                await Task.Delay(dueTime, token);

            // Repeat this loop until cancelled.
            while (!token.IsCancellationRequested)
            {
                // Call our onTick function.
                if (onTick != null)
                    onTick();

                // Wait to repeat again.
                if (interval > TimeSpan.Zero)
                    await Task.Delay(interval, token);
            }
        }

        /// <summary>
        /// Two-digit uppercase hex: 10 gives "A", padded to "0A", and 255 gives "FF"; values above
        /// 255 give more digits.
        /// </summary>
        private string IntToHex(int i)
        {
            string hex = i.ToString("X");
            return ((hex.Length < 2) ? "0" + hex : hex);
        }

		private Color MakeColor(double value)
		{
			// This maps 0 to 1 onto 0 to 510, two 255 steps. So 0 gives pure green (0,255,0), the
			// midpoint gives (255,255,0), and 1 gives pure red (255,0,0).
			value = Math.Min(Math.Max(0, value), 1) * 510;

			int redValue;
			int greenValue;
			if (value < 255)
			{
				greenValue = 255;
				// Red rises with the square root: 100 gives 10 × 16 = 160, and 254 gives 254, so
				// red climbs fast early.
				redValue = (int)(Math.Sqrt(value) * 16);
			}
			else
			{
				redValue = 255;
				value = value - 255;
				// Green falls with the square: 127.5 past the midpoint gives 255 - 63.75 = 191,
				// and 255 gives 0.
				greenValue = (int)(255 - ((value * value) / 255));
			}
			// Both values stay within 0 to 255 here, so the byte casts do not wrap.
			return Color.FromRgb((byte)redValue, (byte)greenValue, 0);
		}
	}
}
