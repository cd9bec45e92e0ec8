/*
 * Drives the static script engine end to end: TryParseCMScript reads a script, then
 * CreateQuestions builds questions into ScriptParser.QuestionList. The asserts read the generated
 * Content and Corrections of those questions. The shared header asks for three questions of five
 * seconds each, which is where list counts of 3 and a Temp of 5 come from. Faulty scripts are
 * checked by their exact exception message, and the image tests run in a temporary current folder.
 */
using System;
using System.IO;
using CalculMental.Classe;
using Xunit;

namespace CalculMental.Tests
{
    public class ScriptParserTests
    {
        private const string Question = @"<Question Texte=""Calcule"" Nbr=""3"" Temps=""5""/>";

        /// <summary>
        /// Parsing must come before CreateQuestions, and both receive the same correction flag.
        /// Only the first generated question is returned.
        /// </summary>
        private static Question Generer(string script, bool correction = false)
        {
            ScriptParser.TryParseCMScript(script, correction);
            ScriptParser.CreateQuestions(correction);
            return ScriptParser.QuestionList[0];
        }

        private static string Formule(Base_Contenue contenu)
        {
            return Assert.IsType<FormuleFixe>(contenu).Latex_Content;
        }

        private static string Texte(Base_Contenue contenu)
        {
            return Assert.IsType<TexteFixe>(contenu).Texte;
        }

        [Fact]
        public void UneFormuleEtSaCorrectionSontGenereesAvecUneVariableCalcul()
        {
            // Worked case: $pgcd(12, 18) is 6, and 6 times 1.5 gives 9. So A + 1 becomes the text
            // 9 + 1 and the correction shows 9: the variable is substituted, but the formula is
            // not computed.
            Question q = Generer(Question + @"
<Variable Nom=""A"" Type=""Calcul"" Valeur=""$pgcd(12, 18) * 1.5""/>
<Formule Formule=""A + 1"" FormuleCorrection=""A""/>", true);

            Assert.Equal(3, ScriptParser.QuestionList.Count);
            Assert.Equal(5, q.Temp);
            Assert.Equal("9 + 1", Formule(q.Content[0]));
            Assert.Equal("Calcule", q.Content[0].Texte_Question);
            Assert.Equal("9", Formule(q.Corrections[0]));
        }

        [Fact]
        public void UneBaliseDeContenuSansCorrectionDonneLaQuestion()
        {
            // Without the correction flag, a Formule or Texte tag still fills the question's
            // Content.
            Assert.Equal("1+1", Formule(Generer(Question + @"<Formule Formule=""1+1""/>").Content[0]));
            Assert.Equal("Vrai ?", Texte(Generer(Question + @"<Texte TexteQuestion=""Vrai ?""/>").Content[0]));
        }

        [Theory]
        [InlineData("1", "oui")]
        [InlineData("2", "non")]
        public void IfElsePrendUneSeuleBranche(string valeur, string attendu)
        {
            // Choix is replaced by its value before the condition is evaluated. So 1 == 1 picks
            // the If branch and 2 == 1 picks the Else branch, and only that branch's Texte is
            // generated.
            Question q = Generer(Question + @"
<Variable Nom=""Choix"" Type=""Texte"" Valeur=""" + valeur + @"""/>
<If Condition=""Choix == 1""/><Texte TexteQuestion=""oui""/><Else/><Texte TexteQuestion=""non""/><EndIf/>");

            Assert.Equal(attendu, Texte(q.Content[0]));
        }

        [Fact]
        public void UnBlocDansUnIfFauxResteSansGeneration()
        {
            // This test only ends if a false If skips its body without running it, because the
            // While inside would never stop. The nested If, Else and EndIf must also not close the
            // outer If, or dedans would be generated.
            Question q = Generer(Question + @"
<Texte TexteQuestion=""dehors""/>
<If Condition=""1 == 2""/>
<While Condition=""1 == 1""/><EndWhile/>
<If Condition=""1 == 1""/><Else/><EndIf/>
<Texte TexteQuestion=""dedans""/>
<EndIf/>");

            Assert.Equal("dehors", Texte(q.Content[0]));
        }

        [Fact]
        public void UnWhileSArreteQuandSaConditionDevientFausse()
        {
            // Trace: Compteur goes 0, 1, 2, 3, 4. At 4 the condition is false, so the loop ends
            // and the formula shows 4.
            Question q = Generer(Question + @"
<Variable Nom=""Compteur"" Type=""Texte"" Valeur=""0""/>
<While Condition=""Compteur < 4""/>
<Variable Nom=""Compteur"" Type=""Calcul"" Valeur=""Compteur + 1""/>
<EndWhile/>
<Formule Formule=""Compteur""/>");

            Assert.Equal("4", Formule(q.Content[0]));
        }

        [Fact]
        public void ChaqueTypeDeVariableDonneSaValeur()
        {
            // Trace: among the values in [1,9], only 8 is even and above 6. In [3,10,20], only 10
            // and 20 exceed 8, and Index != 2 drops 20, which sits at index 2 counting from 0.
            // TableauIndex 1 gives b, so Somme is 8 + 10 = 18.
            Question q = Generer(Question + @"
<Variable Nom=""Pair"" Type=""Entier"" Valeur=""[1,9]"" Param=""Pair % 2 == 0 && Pair > 6""/>
<Variable Nom=""Choix"" Type=""Tableau"" Valeur=""[3,10,20]"" Param=""Choix > Pair && Index != 2""/>
<Variable Nom=""Lettre"" Type=""TableauIndex"" Valeur=""[a,b,c]"" Param=""1""/>
<Variable Nom=""Somme"" Type=""Calcul"" Valeur=""Pair + Choix""/>
<Texte TexteQuestion=""Lettre vaut Somme""/>");

            Assert.Equal("b vaut 18", Texte(q.Content[0]));
        }

        [Fact]
        public void UneVariableNeRemplaceQueDesMotsEntiers()
        {
            Question q = Generer(Question + @"
<Variable Nom=""e"" Type=""Texte"" Valeur=""5""/>
<Texte TexteQuestion=""Que vaut e ?""/>");

            // Only the whole word e is replaced, while the letter e inside Que and vaut stays.
            Assert.Equal("Que vaut 5 ?", Texte(q.Content[0]));
        }

        [Fact]
        public void UnEntierDePlusDe255ValeursAvecParamTrouveSaValeur()
        {
            // A range of 300 values with a filter must still give each of the three questions a
            // multiple of 7 between 1 and 300.
            Generer(Question + @"
<Variable Nom=""N"" Type=""Entier"" Valeur=""[1,300]"" Param=""N % 7 == 0""/>
<Formule Formule=""N""/>");

            Assert.Equal(3, ScriptParser.QuestionList.Count);
            foreach (Question q in ScriptParser.QuestionList)
            {
                int n = int.Parse(Formule(q.Content[0]));
                Assert.InRange(n, 1, 300);
                Assert.Equal(0, n % 7);
            }
        }

        [Fact]
        public void UneImageEstChercheeDansLeDossierImageDuCM()
        {
            using (DossierTemporaire dossier = new DossierTemporaire())
            {
                Directory.CreateDirectory("Image");
                File.WriteAllText(Path.Combine("Image", "chat.png"), "");
                // Path_CM points at the temporary folder, whose Image subfolder holds chat.png. A
                // name missing from that folder fails with a message naming the file.
                ScriptParser.Path_CM = dossier.Chemin;

                Question q = Generer(Question + @"<Image Nom=""chat.png""/>");

                Assert.Equal("chat.png", Assert.IsType<ImageFixe>(q.Content[0]).Name);
                Exception manque = Assert.ThrowsAny<Exception>(() => Generer(Question + @"<Image Nom=""chien.png""/>"));
                Assert.Contains("Le fichier image chien.png n'existe pas", manque.Message);
            }
        }

        [Theory]
        [InlineData(@"<Question Texte=""a"" Nbr=""1"" Temps=""1""", "Il manque une fermeture de balise/texte")]
        [InlineData(@"<Bonjour/>", "La balise utilisé n'existe pas")]
        [InlineData(@"<Variable Type=""Entier"" Valeur=""[1,2]""/>", "La nom de la variable n'est pas bien définie")]
        [InlineData(@"<Variable Nom=""Index"" Type=""Entier"" Valeur=""[1,2]""/>", "Ce nom de variables n'est pas autorisé Index")]
        [InlineData(@"<Variable Nom=""L"" Type=""TableauIndex"" Valeur=""[a,b]"" Param=""2""/>", "L'index spécifier pour L de type TableauIndex est hors limites")]
        public void UnScriptFautifEstRefuseAvecSonMessage(string script, string message)
        {
            Exception erreur = Assert.ThrowsAny<Exception>(() => ScriptParser.TryParseCMScript(script));
            Assert.Equal(message, erreur.Message);
        }

        [Theory]
        [InlineData(@"<Question Texte=""a"" Nbr=""7"" Temps=""1""/>", 7)]
        [InlineData(@"<Question Texte=""a"" Nbr=""Auto"" Temps=""1""/>", -1)]
        [InlineData(@"<Question Texte=""a"" Nbr=""1"" Temps=""1""/><Inconnue/>", -2)]
        public void NbrQuestionDUnCMScripte(string script, int attendu)
        {
            // NbrQuestion gives the header's Nbr, -1 for Auto, and -2 when the script does not
            // parse.
            Assert.Equal(attendu, new CM() { IsScripted = true, Script = script }.NbrQuestion());
        }

        [Fact]
        public void NbrQuestionChercheLesImagesDansLeDossierDuCM()
        {
            using (DossierTemporaire dossier = new DossierTemporaire())
            {
                Directory.CreateDirectory(Path.Combine("Tables", "Image"));
                File.WriteAllText(Path.Combine("Tables", "Image", "chat.png"), "");
                ScriptParser.Path_CM = dossier.Chemin;
                // chat.png exists only under Tables/Image and not under Path_CM. A count of 3
                // therefore shows that NbrQuestion looks for images in the folder named by
                // PathInfo.
                CM cm = new CM() { IsScripted = true, Script = Question + @"<Image Nom=""chat.png""/>", PathInfo = Path.Combine(dossier.Chemin, "Tables") };

                Assert.Equal(3, cm.NbrQuestion());
            }
        }
    }
}
