/*
 * Fills the help window's example editors, each with one sample script in the tag language of the
 * set scripts: Question, Variable, Formule, Image, Texte, If/EndIf and While/EndWhile. The
 * constructor only assigns the texts to the editors and runs none of them. InitializeComponent has
 * to come first, because the editors it fills are created from the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalculMental.Fenetre
{
    /// <summary>
    /// Logique d'interaction pour Script_Help.xaml
    /// </summary>
    public partial class Script_Help : Window
    {
        public Script_Help()
        {
            // Creates the named editors from the XAML; assigning Text before this call would hit
            // fields that are still null.
            InitializeComponent();

            #region Question 
            // Shows Nbr naming a variable declared on the line before, instead of a literal
            // number.
            QuestionTextEditor.Text = @"<Variable Nom=""NbrQuestion"" Type=""Entier"" Valeur=""[1,10]""/>
<Question Texte=""Effectuer le calcul suivant :"" Nbr=""NbrQuestion"" Temps=""20""/>";
            #endregion
            #region Formule
            // Variable names are written straight into the LaTeX of the Formule line.
            FormuleTextEditor.Text = @"<Question Texte=""Effectuer le calcul suivant :"" Nbr=""10"" Temps=""20""/>
<Variable Nom=""Numerateur1"" Type=""Entier"" Valeur=""[1,20]""/>
<Variable Nom=""Numerateur2"" Type=""Entier"" Valeur=""[1,20]""/>
<Variable Nom=""Denominateur1"" Type=""Entier"" Valeur=""[2,10]""/>
<Variable Nom=""Denominateur2"" Type=""Entier"" Valeur=""[2,10]""/>
<Formule Formule=""\frac{Numerateur1}{Denominateur1}+\frac{Numerateur2}{Denominateur2}""/>";
            #endregion
            #region Image
            // A Tableau variable lists image file names, and the Image tag refers to that variable
            // by name.
            ImageTextEditor.Text = @"<Question Texte="" Que dit le chat ?"" Nbr=""5"" Temps=""20""/>
<Variable Nom=""NomQuestion"" Type=""Tableau"" Valeur=""[Q1.png,Q2.png,Q3.png,Q4.png,Q5.png]""/>
<Image Nom=""NomQuestion""/>";
            #endregion
            #region Variable 1
            // Shows a Texte variable whose value is made from the names of two earlier variables.
            Variable1TextEditor.Text = @"<Variable Nom=""Debut"" Type=""Texte"" Valeur=""Effectue le""/>
<Variable Nom=""Fin"" Type=""Texte"" Valeur=""calcul suivant""/>
<Variable Nom=""Question"" Type=""Texte"" Valeur=""Debut Fin""/>";
            #endregion
            #region Variable 2
            // Shows the bounds of an Entier range given as variable names instead of numbers.
            Variable2TextEditor.Text = @"<Variable Nom=""Var1"" Type=""Texte"" Valeur=""-10""/>
<Variable Nom=""Var2"" Type=""Texte"" Valeur=""15""/>
<Variable Nom=""ValeurEntiere"" Type=""Entier"" Valeur=""[Var1,Var2]""/>";
            #endregion
            #region Variable 3
            // Adds a Param attribute holding a condition that compares the new variable with an
            // earlier one.
            Variable3TextEditor.Text = @"<Variable Nom=""Var1"" Type=""Entier"" Valeur=""[0,10]""/>
<Variable Nom=""Var2"" Type=""Entier"" Valeur=""[0,10]""/>
<Variable Nom=""ValeurFinale"" Type=""Tableau"" Valeur=""[30,-12,25,Var2]"" Param=""ValeurFinale != Var1""/>";
            #endregion
            #region Variable 4
            // Chains Calcul variables, calls the $pgcd and $iifs functions, and passes the result
            // to FormuleCorrection.
            Variable4TextEditor.Text = @"<Question Texte=""Effectue le calcul suivant"" Nbr=""10"" Temps=""1""/>
<Variable Nom=""Numerateur1"" Type=""Entier"" Valeur=""[1,10]""/>
<Variable Nom=""Numerateur2"" Type=""Entier"" Valeur=""[1,10]""/>
<Variable Nom=""Coefficient"" Type=""Tableau"" Valeur=""[2,3,4,5,6,10,100]""/>
<Variable Nom=""Denominateur1"" Type=""Entier"" Valeur=""[2,10]""/>
<Variable Nom=""Denominateur2"" Type=""Calcul"" Valeur=""Denominateur1*Coefficient""/>
<Variable Nom=""Numerateurc"" Type=""Calcul"" Valeur=""Numerateur1*Coefficient-Numerateur2""/>
<Variable Nom=""VarPGCD"" Type=""Calcul"" Valeur=""$pgcd(Numerateurc, Denominateur2)""/>
<Variable Nom=""Numerateurd"" Type=""Calcul"" Valeur=""Numerateurc / VarPGCD""/>
<Variable Nom=""Denominateurd"" Type=""Calcul"" Valeur=""Denominateur2 / VarPGCD""/>
<Variable Nom=""Formule1"" Type=""Texte"" Valeur=""\frac{Numerateurc}{Denominateur2}""/>
<Variable Nom=""Formule2"" Type=""Texte"" Valeur=""Formule1=\frac{Numerateurd}{Denominateurd}""/>
<Variable Nom=""Formulef"" Type=""Calcul"" Valeur=""$iifs(Denominateur2 == Denominateurd,Formule1,Formule2)""/>
<Formule Formule=""\frac{Numerateur1}{Denominateur1}-\frac{Numerateur2}{Denominateur2}"" FormuleCorrection=""Formulef""/>";
            #endregion
            #region If
            // Two If/EndIf blocks test the same variable, so each value picks one content tag.
            IfTextEditor.Text = @"<Variable Nom=""Var1"" Type=""Entier"" Valeur=""[0,1]""/>
<If Condition=""Var1 == 0""/>
<Formule Formule=""\frac{5}{12}-\frac{1}{3}"" FormuleCorrection=""\frac{1}{12}""/>
<EndIf/>
<If Condition=""Var1 == 1""/>
<Image Nom=""Question.png""/>
<EndIf/>";
            #endregion
            #region While
            // A While/EndWhile loop increments a Calcul counter, and its condition compares that
            // counter with a literal.
            WhileTextEditor.Text = @"<Variable Nom=""IndexBoucle"" Type=""Texte"" Valeur=""0""/>
<Variable Nom=""Texte"" Type=""Texte"" Valeur=""1""/>
<While Condition=""IndexBoucle < 5""/>
<Variable Nom=""Texte"" Type=""Texte"" Valeur=""Texte + 1""/>
<Variable Nom=""IndexBoucle"" Type=""Calcul"" Valeur=""IndexBoucle + 1""/>
<EndWhile/>";
            #endregion
            #region Texte
            // Each If branch sets both ValeurTest and Reponse, which the final Texte tag uses as
            // question and correction.
            TexteTextEditor.Text = @"<Question Texte="" L'affirmation suivantes est-elle vraie ou fausse ?"" Nbr=""10"" Temps=""20""/>
<Variable Nom=""NbrPremier"" Type=""Tableau"" Valeur=""[2,3,5,7,11,13,17,19,23,29,31,37]""/>
<Variable Nom=""Type"" Type=""Entier"" Valeur=""[0,3]""/>

<If Condition=""Type==0 || Type==1""/>
<Variable Nom=""ValeurTest"" Type=""Texte"" Valeur=""NbrPremier est Premier""/>
<Variable Nom=""Reponse"" Type=""Texte"" Valeur=""Vrai""/>
<EndIf/>
<If Condition=""Type==2""/>
<Variable Nom=""Aleatoire"" Type=""Entier"" Valeur=""[2,100]""/>
<Variable Nom=""ValeurModif"" Type=""Calcul"" Valeur=""2 * Aleatoire""/>
<Variable Nom=""ValeurTest"" Type=""Texte"" Valeur=""ValeurModif est Premier""/>
<Variable Nom=""Reponse"" Type=""Texte"" Valeur=""Faux""/>
<EndIf/>
<If Condition=""Type==3""/>
<Variable Nom=""Aleatoire"" Type=""Entier"" Valeur=""[2,100]""/>
<Variable Nom=""ValeurModif"" Type=""Calcul"" Valeur=""3 * Aleatoire""/>
<Variable Nom=""ValeurTest"" Type=""Texte"" Valeur=""ValeurModif est Premier""/>
<Variable Nom=""Reponse"" Type=""Texte"" Valeur=""Faux""/>
<EndIf/>

<Texte TexteQuestion=""ValeurTest"" TexteCorrection=""Reponse""/>";
            #endregion


        }
    }
}
