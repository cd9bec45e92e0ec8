/*
 * A WPF dialog that edits one question: for each subject it holds a question entry and an
 * answer-key entry, each a formula, an image or a text. On load it builds the LaTeX parser, the
 * sorted image list and the subject combo box, then fills the form with LoadData. Switching
 * subject or answer-key mode first writes the form back with SaveData into the slot still
 * selected, then loads the new slot. The chargementTermine flag stays false while controls are
 * filled from code, so their change handlers do nothing. Text typed in simple notation is
 * rewritten as LaTeX into inputTextBox, whose rendered formula can be exported as SVG or PNG.
 */
using System.Collections.Generic;
using CalculMental.Classe;
using Microsoft.Win32;
using System.Text;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using WpfMath;
using WpfMath.Controls;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour CreateurQuestion.xaml
    /// </summary>
    public partial class CreateurQuestion : Window
    {
        /// <summary>
        /// Supplies the Path_Base and Nom folders that hold the Image directory; it must be set
        /// before the window loads, because CreateListSprite reads it there.
        /// </summary>
        public Classe.CM Cm_Selected;
        /// <summary>
        /// Stays null until Window_Loaded runs, so ParseFormula can only be used after the window
        /// has loaded.
        /// </summary>
        private TexFormulaParser formulaParser;
        /// <summary>
        /// The question being edited; assign it before showing the window and read it back
        /// afterwards, since saves replace its entries in place.
        /// </summary>
        internal Question Contenue { get => contenue; set => contenue = value; }

        private Classe.Question contenue = new Classe.Question();
        /// <summary>
        /// Index of the subject the form currently shows; SaveData writes to this slot before it
        /// changes.
        /// </summary>
        private int selected_sujet = 0;
        /// <summary>
        /// False shows the question set (Content), true shows the answer-key set (Corrections).
        /// </summary>
        private bool selected_Correction = false;
        /// <summary>
        /// Image file names only, without folders, sorted in the same order as the items of
        /// Question_ListeImage, so a name's index is also its list index.
        /// </summary>
        private List<string> spritelist = new List<string>();
        /// <summary>
        /// Character index in inputTextBox where the next toolbar piece is inserted.
        /// </summary>
        private int position_insertion = 0;
        /// <summary>
        /// When false, change handlers return at once, so filling controls from code neither saves,
        /// converts nor previews anything.
        /// </summary>
        private bool chargementTermine = false;
        /// <summary>
        /// Any one-character entry ends a numerator, denominator or exponent outside parentheses;
        /// the three- and four-letter names are function names that a scan steps over as a unit.
        /// </summary>
        List<string> oper = new List<string>
        {
            "+","-","*","/","sqrt","cos","sin","tan","exp"
        };

        /// <summary>
        /// Cm_Selected and Contenue are not used here; they are only read once the window's Loaded
        /// event fires.
        /// </summary>
        public CreateurQuestion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null after showing an error box if the text is not valid LaTeX, so callers must
        /// check for null.
        /// </summary>
        private TexFormula ParseFormula(string input)
        {
            TexFormula formula = null;
            try
            {
                formula = formulaParser.Parse(input,null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while parsing the given input:" + Environment.NewLine + Environment.NewLine + ex.Message, "WPF-Math Example", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return formula;
        }

        /// <summary>
        /// The toolbar handler ButtonObj_Click skips the button with this name, so the export is
        /// handled only here.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog()
            {
                Filter = "SVG Files (*.svg)|*.svg|PNG Files (*.png)|*.png"
            };

            if (dlg.ShowDialog() == false)
                return;

            var formula = ParseFormula(inputTextBox.Text);
            if (formula == null)
                return;

            // The scale comes from the on-screen formula control, so the export matches the
            // preview size.
            var renderer = formula.GetRenderer(TexStyle.Display, this.formula.Scale, "Arial");
            var filename = dlg.FileName;
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                // FilterIndex is 1-based and follows the order of the Filter string: 1 is SVG, 2
                // is PNG.
                switch (dlg.FilterIndex)
                {
                    case 1: // SVG
                        // The geometry is converted to SVG path text, which AddSVGHeader then
                        // wraps into a complete document.
                        var geom = renderer.RenderToGeometry(0, 0);

                        var svgConverter = new SVGConverter();
                        string svgText = svgConverter.ConvertGeometry(geom);
                        string svgDocument = this.AddSVGHeader(svgText);

                        // write out .svg file to filesystem
                        using (var writer = new StreamWriter(stream))
                        {
                            writer.WriteLine(svgDocument);
                        }
                        break;

                    case 2: // PNG
                        var image = renderer.RenderToBitmap(0, 0);
                        var png = new System.Windows.Media.Imaging.PngBitmapEncoder
                        {
                            Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(image), }
                        };

                        png.Save(stream);
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps the converted geometry in an XML declaration and an svg root element in the SVG
        /// namespace.
        /// </summary>
        private string AddSVGHeader(string svgText)
        {
            var sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>")
                .AppendLine("<svg xmlns=\"http://www.w3.org/2000/svg\" version=\"1.1\" >")
                .AppendLine(svgText)
                .AppendLine("</svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Order matters: the parser and the image list must exist before LoadData, which looks up
        /// the stored image name in spritelist.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.formulaParser = new TexFormulaParser();
            // Set while chargementTermine is still false, so this default is not converted to
            // LaTeX here.
            FormuleSimple.Text = "1/4+3";
            CreateListSprite();
            Question_Name.Text = contenue.Description;
            chargementTermine = false;
            // One entry per subject, labelled from 1; the count comes from
            // XML_Data.CM_Selected.Sujet.
            Question_sujet.Items.Clear();
            for (int i = 0; i < XML_Data.CM_Selected.Sujet; i++)
            {
                Question_sujet.Items.Add(new ComboBoxItem() { Content = "Sujet " + (i + 1) });
            }
            // Raises SelectionChanged, but the handler returns because chargementTermine is false,
            // so no empty form is saved.
            Question_sujet.SelectedIndex = 0;
            LoadData();
        }

        /// <summary>
        /// Lists every .png or .jpg under the Image folder, including subfolders; the extension
        /// check ignores case.
        /// </summary>
        private void CreateListSprite()
        {
            Question_ListeImage.Items.Clear();
            string Image_Path = System.IO.Path.Combine(Cm_Selected.Path_Base, Cm_Selected.Nom);
            Image_Path = System.IO.Path.Combine(Image_Path, "Image");
            // Directory.EnumerateFiles throws if the folder does not exist, and nothing here
            // catches that.
            spritelist = Directory.EnumerateFiles(Image_Path, "*.*", SearchOption.AllDirectories)
                .Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".jpg")).ToList();
            spritelist = spritelist.Select(x => Path.GetFileName(x)).ToList();
            spritelist.Sort();
            int nb = 0;
            foreach (var item in spritelist)
            {
                ListViewItem item2 = new ListViewItem() { Content = item };
                // Even rows get a light tint and odd rows stay white, giving alternating row
                // colours.
                Color color = nb % 2 == 0 ? Color.FromRgb(239, 244, 247) : Colors.White;
                item2.Background = new SolidColorBrush(color);
                Question_ListeImage.Items.Add(item2);
                nb++;
            }
        }

        /// <summary>
        /// Reads the entry for the current subject from either the question set or the answer-key
        /// set, depending on selected_Correction, and fills the matching controls. Anything that is
        /// neither a formula, an image nor a text selects the Script type and fills nothing else.
        /// The image preview is shown only for an image.
        /// </summary>
        private void LoadData()
        {
            // Setting the controls below would otherwise fire their handlers, for example
            // rewriting inputTextBox from FormuleSimple.
            chargementTermine = false;
            Base_Contenue rt;
            if (!selected_Correction)
                rt = contenue.Content[selected_sujet];
            else
                rt = contenue.Corrections[selected_sujet];
            Question_Preview_Image.Visibility = Visibility.Collapsed;
            if (rt is FormuleFixe)
            {
                FormuleFixe T = rt as FormuleFixe;
                Question_TypeQuestion.SelectedIndex = 0;
                Question_Question.Text = T.Texte_Question;
                // FormuleSimple is filled while the handler is disabled, so the stored LaTeX
                // written next is not replaced by a fresh conversion.
                FormuleSimple.Text = T.Easy_Content;
                inputTextBox.Text = T.Latex_Content;
                Slider_Scale.Value = T.Scale;
            }
            else if (rt is ImageFixe)
            {
                Question_TypeQuestion.SelectedIndex = 1;
                ImageFixe T = rt as ImageFixe;
                Question_Question.Text = T.Texte_Question;
                // IndexOf returns -1 for a name no longer on disk, which clears the selection.
                Question_ListeImage.SelectedIndex = spritelist.IndexOf(T.Name);
                AfficherImage();
            }
            else if (rt is TexteFixe)
            {
                Question_TypeQuestion.SelectedIndex = 3;
                TexteFixe T = rt as TexteFixe;
                Question_Question.Text = T.Texte_Question;
                Question_Texte.Text = T.Texte;
            }
            else { Question_TypeQuestion.SelectedIndex = 2; Console.WriteLine("Script Question"); }
            chargementTermine = true;
        }

        private void ButtonObj_Click(object sender, RoutedEventArgs e)
        {
            Button tmp = sender as Button;
            // This handler is shared by the toolbar buttons and skips the export button.
            if (tmp.Name != "saveButton")
            {
                FormulaControl controle = tmp.Content as FormulaControl;
                // Spaces keep the inserted piece separate from its neighbours. position_insertion
                // then moves past it, so repeated clicks append in order. A position left beyond a
                // text that got shorter since inserts at its end.
                string input = " " + controle.Formula + " ";
                position_insertion = Math.Min(position_insertion, inputTextBox.Text.Length);
                inputTextBox.Text = inputTextBox.Text.Insert(position_insertion, input);
                // Example: with text "a+b", a position of 1 and formula x, " x " is inserted to
                // give "a x +b", and the position becomes 4.
                position_insertion += input.Length;
            }
        }

        /// <summary>
        /// Clicking a toolbar button takes the focus away, so the caret is saved here to know where
        /// the piece goes.
        /// </summary>
        private void inputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            position_insertion = inputTextBox.CaretIndex;
        }

        /// <summary>
        /// Converts simple notation into LaTeX and overwrites inputTextBox. Example: "1/4+3" gives
        /// \frac{1}{4}+3, "(1+2)/3" gives \frac{1+2}{3}, "1/2/3" gives \frac{\frac{1}{2}}{3} and
        /// "x^(n+1)" gives x^{n+1}.
        /// </summary>
        private void FormuleSimple_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!chargementTermine)
                return;
            TextBox tmp = sender as TextBox;
            string input = tmp.Text;
            if (input.Length == 0)
                return;
            string precedent = "";
            string suivant = "";
            // A trailing slash has no denominator yet, so nothing is converted until more is
            // typed.
            if (input[input.Length - 1] == '/')
                return;
            // Each pass turns the first '/' into frac{num}{den}, removing that slash, so the loop
            // ends; an earlier fraction becomes part of the numerator of a later one.
            while (input.IndexOf('/') >= 0)
            {
                int init_i = input.IndexOf('/');
                int i = 0;
                int nbpara = 0;
                bool do_a_parenthese_precedent = true;
                i = init_i - 1;
                // Scans left from the slash, counting parentheses, and stops at an operator
                // outside any group or at the '(' that closes a balanced group.
                for (; i > -1; i--)
                {
                    if (input[i] == ')')
                    {
                        nbpara++;
                        continue;
                    }
                    else if (input[i] == '(')
                    {
                        nbpara--;
                        // An unmatched '(' means the fraction sits inside an enclosing group; the
                        // flag tells both scans to leave that parenthesis outside the fraction.
                        if (nbpara < 0)
                        {
                            do_a_parenthese_precedent = false;
                            break;
                        }
                        else if (nbpara == 0)
                        {
                            // The name ends just before the '(', and i stops just before the name
                            if (i > 2)
                            {
                                if (oper.Contains($"{input[i - 3]}{input[i - 2]}{input[i - 1]}"))
                                    i -= 4;
                            }
                            if (i > 3)
                            {
                                if (oper.Contains($"{input[i - 4]}{input[i - 3]}{input[i - 2]}{input[i - 1]}"))
                                    i -= 5;
                            }
                            break;
                        }
                        else
                            continue;
                    }
                    else if (oper.Contains(input[i].ToString()) && nbpara <= 0)
                    {
                        break;
                    }
                }
                int Begin_Numerateur = i;
                // A numerator that is one parenthesised group just before the slash loses its
                // parentheses; Begin_Numerateur moves before the '(' so the splice drops it.
                if (Begin_Numerateur >= 0 && input[Begin_Numerateur] == '(' && input[init_i - 1] == ')')
                {
                    precedent = input.Substring(Begin_Numerateur + 1, (init_i - 2) - (Begin_Numerateur));
                    Begin_Numerateur -= 1;
                }
                else
                {
                    // A balanced group followed by other characters keeps its '(' in the
                    // numerator, while an enclosing '(' stays outside. Example: "(1/2)+3" becomes
                    // "(frac{1}{2})+3".
                    if (Begin_Numerateur >= 0 && input[Begin_Numerateur] == '(' && do_a_parenthese_precedent)
                        Begin_Numerateur--;
                    precedent = input.Substring(Begin_Numerateur + 1, (init_i - 1) - (Begin_Numerateur));
                }
                // The denominator starts right after the slash, and a function name there is
                // skipped so that its letters are not scanned.
                i = init_i + 1;
                nbpara = 0;
                if (i < input.Length - 2)
                {
                    if (oper.Contains($"{input[i]}{input[i + 1]}{input[i + 2]}"))
                        i += 3;
                }
                if (i < input.Length - 3)
                {
                    if (oper.Contains($"{input[i]}{input[i + 1]}{input[i + 2]}{input[i + 3]}"))
                        i += 4;
                }
                for (; i < input.Length; i++)
                {
                    // When the numerator met an enclosing '(', inner '(' are not counted, so the
                    // enclosing ')' drops the depth below zero and ends the denominator before it.
                    if (input[i] == '(' && do_a_parenthese_precedent)
                    {
                        nbpara++;
                        continue;
                    }
                    else if (input[i] == ')')
                    {
                        nbpara--;
                        if (nbpara < 0)
                        {
                            break;
                        }
                        else if (nbpara == 0)
                        {
                            // The closing parenthesis ends the denominator and is kept in it
                            if (i + 1 < input.Length && input[i + 1] != '^')
                            {
                                i++;
                                break;
                            }
                            do_a_parenthese_precedent = false;
                            continue;
                        }
                        else
                            continue;
                    }
                    else if (oper.Contains(input[i].ToString()) && nbpara <= 0)
                    {
                        break;
                    }
                }
                if (init_i == input.Length - 1)
                {
                    break;
                }
                // The last index of the denominator: the final character when the scan ran to the
                // end, otherwise the character before where it stopped.
                int End_Denominateur = (i == input.Length) ? input.Length - 1 : i - 1;
                // A denominator wrapped in one pair of parentheses loses them. Example: "1/(2+3)"
                // gives "frac{1}{2+3}".
                if (input[init_i + 1] == '(' && input[End_Denominateur] == ')')
                {
                    suivant = input.Substring(init_i + 2, (End_Denominateur - 2) - init_i);
                }
                else
                {
                    suivant = input.Substring(init_i + 1, (End_Denominateur) - init_i);
                }
                // Keeps the text before the numerator and after the denominator, and splices the
                // fraction in between.
                input = input.Substring(0, Begin_Numerateur + 1) + "frac{" + precedent + "}{" + suivant + "}" + input.Substring(End_Denominateur + 1, input.Length - 1 - End_Denominateur);
            }
            input = input.Replace("frac", @"\frac");
            // '*' is in oper, so it has already bounded the fractions before being turned into
            // \times.
            input = input.Replace("*", @"\times");
            // Each pass replaces the first '^' and its exponent with the marker power{...};
            // writing "^{" directly would leave a '^' and the loop would never end.
            while (input.IndexOf('^') >= 0)
            {
                int init_i = input.IndexOf('^');
                int i = 0;
                int nbpara = 0;
                bool do_a_parenthese_precedent = true;
                i = init_i + 1;
                nbpara = 0;
                if (i < input.Length - 2)
                {
                    if (oper.Contains($"{input[i]}{input[i + 1]}{input[i + 2]}"))
                        i += 3;
                }
                if (i < input.Length - 3)
                {
                    if (oper.Contains($"{input[i]}{input[i + 1]}{input[i + 2]}{input[i + 3]}"))
                        i += 4;
                }
                for (; i < input.Length; i++)
                {
                    if (input[i] == '(' && do_a_parenthese_precedent)
                    {
                        nbpara++;
                        continue;
                    }
                    else if (input[i] == ')')
                    {
                        nbpara--;
                        // A closing parenthesis at depth zero or below ends the exponent, unless
                        // another '^' follows or it is the last character.
                        if (nbpara <= 0)
                        {
                            // The closing parenthesis ends the exponent and is kept in it
                            if (i + 1 < input.Length && input[i + 1] != '^')
                            {
                                i++;
                                break;
                            }
                            do_a_parenthese_precedent = false;
                            continue;
                        }
                        else
                            continue;
                    }
                    else if (oper.Contains(input[i].ToString()) && nbpara <= 0)
                    {
                        break;
                    }
                }
                if (init_i == input.Length - 1)
                {
                    break;
                }
                int End_Denominateur = (i == input.Length) ? input.Length - 1 : i - 1;
                // Parentheses right after '^' are dropped from an exponent longer than one group.
                // Example: "x^(n+1)" gives "xpower{n+1}".
                if (End_Denominateur - 2 - init_i > 0 && input[init_i + 1] == '(')
                {
                    suivant = input.Substring(init_i + 2, (End_Denominateur - 2) - init_i);
                }
                else
                {
                    suivant = input.Substring(init_i + 1, (End_Denominateur) - init_i);
                }
                string tmp_input = input.Substring(0, init_i) + "power{" + suivant + "}";
                if (End_Denominateur + 1 < input.Length)
                    tmp_input += input.Substring(End_Denominateur + 1, input.Length - 1 - End_Denominateur);
                input = tmp_input;
            }
            // Done after the loop, so the superscript two is not wrapped in braces.
            input = input.Replace(@"²", @"^2");
            input = input.Replace(@"power", @"^");
            // Any LaTeX typed by hand in inputTextBox is replaced on every change to the simple
            // text.
            inputTextBox.Text = input;
        }

        private void Question_sujet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!chargementTermine)
                return;
            // The form is saved into the old subject before selected_sujet changes; reversing the
            // order would write it into the new subject.
            SaveData(selected_sujet);
            selected_sujet = Question_sujet.SelectedIndex;
            LoadData();
        }

        /// <summary>
        /// Replaces the stored entry with a new object built from the controls, so fields of the
        /// old entry that are not shown in the form are not carried over. Script type saves nothing
        /// except the description; Texte type takes its text from the Script tab's text box.
        /// </summary>
        private void SaveData(int id)
        {
            // The description is saved for every type, including Script.
            contenue.Description = Question_Name.Text;
            if (Question_TypeQuestion.SelectedIndex == 0)//FormulaType
            {
                FormuleFixe New_contenu = new FormuleFixe();
                New_contenu.Sujet = id;
                New_contenu.Texte_Question = Question_Question.Text;
                New_contenu.Easy_Content = FormuleSimple.Text;
                New_contenu.Latex_Content = inputTextBox.Text;
                New_contenu.Scale = Slider_Scale.Value;
                if (selected_Correction)
                    contenue.Corrections[id] = New_contenu;
                else
                    contenue.Content[id] = New_contenu;
            }
            else if (Question_TypeQuestion.SelectedIndex == 1)//ImageType
            {
                ImageFixe New_contenu = new ImageFixe();
                New_contenu.Texte_Question = Question_Question.Text;
                New_contenu.Sujet = id;
                // Without a selected image the new entry's Name is left unset.
                if (Question_ListeImage.SelectedIndex != -1)
                    New_contenu.Name = (Question_ListeImage.SelectedItem as ListViewItem).Content.ToString();
                if (selected_Correction)
                    contenue.Corrections[id] = New_contenu;
                else
                    contenue.Content[id] = New_contenu;
            }
            else if (Question_TypeQuestion.SelectedIndex == 3)//TexteType
            {
                TexteFixe New_contenu = new TexteFixe();
                New_contenu.Texte_Question = Question_Question.Text;
                New_contenu.Sujet = id;
                New_contenu.Texte = Question_Texte.Text;
                if (selected_Correction)
                    contenue.Corrections[id] = New_contenu;
                else
                    contenue.Content[id] = New_contenu;
            }
            else { Console.WriteLine("Script Question"); }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            SaveData(selected_sujet);
            Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            SaveData(selected_sujet);
        }

        /// <summary>
        /// Closes without saving the form as shown, but anything already written into contenue by
        /// Apply or by switching subject stays there.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Explorer_Click(object sender, RoutedEventArgs e)
        {
            // Here the path is built from the executable's folder, while CreateListSprite combines
            // Path_Base with nothing before it.
            string Base_Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string Path_Img = $@"{Base_Path}\{Cm_Selected.Path_Base}\{Cm_Selected.Nom}\Image";
            Console.WriteLine(Path_Img);
            // Starting a folder path opens it in the system file explorer.
            System.Diagnostics.Process.Start(Path_Img);
        }

        private void Question_ListeImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!chargementTermine)
                return;
            AfficherImage();
        }

        /// <summary>
        /// Shows the picture selected in the list over the formula preview. Without a selection
        /// (no picture chosen, or a file since removed from the Image folder) no picture is shown.
        /// </summary>
        private void AfficherImage()
        {
            Question_Preview_Image.Visibility = Visibility.Visible;
            // The previous picture is cleared before the selection check, so an empty selection
            // shows nothing.
            Question_Preview_Image.Source = null;
            if (Question_ListeImage.SelectedItem == null)
                return;
            string nom_image = (Question_ListeImage.SelectedItem as ListViewItem).Content.ToString();
            string Base_Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string Path_Img = $@"{Base_Path}\{Cm_Selected.Path_Base}\{Cm_Selected.Nom}\Image\{nom_image}";
            Question_Preview_Image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path_Img));
        }

        private void Question_Correction_Checked(object sender, RoutedEventArgs e)
        {
            if (!chargementTermine)
                return;
            // The form is saved while selected_Correction still names the set it came from, and
            // only then is the new mode read; IsChecked.Value throws if the box is in its
            // undetermined state.
            SaveData(selected_sujet);
            selected_Correction = Question_Correction.IsChecked.Value;
            LoadData();
        }

        private void Question_Texte_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
