/*
 * Checks that CM's settings and questions survive a write to XElement and a read back. Checks that
 * a missing element stops the read with an exception instead of being defaulted. Checks how the
 * equality operators of content objects treat unlike and null operands. Question lists are read
 * into a CM whose list already holds an entry, which shows that reading replaces the list rather
 * than appending to it.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using CalculMental.Classe;
using Xunit;

namespace CalculMental.Tests
{
    public class CMTests
    {
        [Fact]
        public void LesParametresSeRelisentDepuisLeurXElement()
        {
            CM cm = new CM()
            {
                Nom = "Fractions", Sujet = 3, SousTitre = "#Formule \\frac{1}{2}", MessageFin = "Fin", Auteur = "M. Martin",
                VisibilitéTemps = false, IndicateurTemps = 2, Décompte = false, Correction = true,
                Script = "<Question Texte=\"a\" Nbr=\"2\" Temps=\"3\"/>", IsScripted = true, Path_Base = "Fichier Data/Classe", Version = "1.1"
            };

            CM relu = CM.LoadXElement(cm.GetXElement());

            Assert.Equal((cm.Nom, cm.Sujet, cm.SousTitre, cm.MessageFin, cm.Auteur, cm.Script, cm.Path_Base, cm.Version),
                (relu.Nom, relu.Sujet, relu.SousTitre, relu.MessageFin, relu.Auteur, relu.Script, relu.Path_Base, relu.Version));
            Assert.Equal((false, 2, false, true, true), (relu.VisibilitéTemps, relu.IndicateurTemps, relu.Décompte, relu.Correction, relu.IsScripted));
            // A freshly loaded CM reports no pending rename, even though Nom was set before
            // saving.
            Assert.False(relu.NameChanged);
            // The reloaded CM's Update is expected to fall on today's date, and only the date part
            // is compared.
            Assert.Equal(DateTime.Now.Date, relu.Update.Date);
        }

        [Fact]
        public void UnParametreManquantEmpecheLaLecture()
        {
            XElement config = new CM().GetXElement();
            config.Element("Sujet").Remove();

            // With the Sujet element removed, LoadXElement fails with a NullReferenceException
            // instead of falling back to a default.
            Assert.Throws<NullReferenceException>(() => CM.LoadXElement(config));
        }

        [Fact]
        public void LesQuestionsSeRelisentAvecChaqueTypeDeContenu()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A French culture, whose decimal separator is a comma, is set so that the Scale of
            // 22.5 must survive being written and read under it. The finally block restores the
            // previous culture.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                CM cm = new CM();
                Question question = new Question() { Description = "Q1", Temp = 12, ID = 4 };
                question.Content.Add(new FormuleFixe() { Sujet = 0, Texte_Question = "Calcule", Latex_Content = "\\frac{1}{3}", Easy_Content = "1/3", Scale = 22.5 });
                question.Content.Add(new ImageFixe() { Sujet = 1, Name = "chat.png" });
                question.Content.Add(new ScriptFixe() { Sujet = 2, Script = "<Formule Formule=\"1\"/>" });
                question.Corrections.Add(new TexteFixe() { Sujet = 0, Texte = "Vrai" });
                cm.Questions.Add(question);
                XElement questions = cm.GetQuestionsXElement();
                // A Content element with an unknown Type is added to the corrections. The
                // exact-type check below shows it is read back as a plain Base_Contenue rather
                // than rejected.
                questions.Element("Question").Element("Corrections").Add(new XElement("Content", new XAttribute("Type", "Autre")));

                CM relu = new CM();
                // The stale question placed here must be gone after loading, which Assert.Single
                // checks.
                relu.Questions.Add(new Question());
                relu.LoadQuestionsXElement(questions);

                Question q = Assert.Single(relu.Questions);
                Assert.Equal(("Q1", 12, 4), (q.Description, q.Temp, q.ID));
                FormuleFixe formule = Assert.IsType<FormuleFixe>(q.Content[0]);
                Assert.Equal(("Calcule", "\\frac{1}{3}", "1/3", 22.5), (formule.Texte_Question, formule.Latex_Content, formule.Easy_Content, formule.Scale));
                Assert.Equal((1, "chat.png"), (q.Content[1].Sujet, Assert.IsType<ImageFixe>(q.Content[1]).Name));
                Assert.Equal((2, "<Formule Formule=\"1\"/>"), (q.Content[2].Sujet, Assert.IsType<ScriptFixe>(q.Content[2]).Script));
                Assert.Equal("Vrai", Assert.IsType<TexteFixe>(q.Corrections[0]).Texte);
                Assert.Equal(typeof(Base_Contenue), q.Corrections[1].GetType());

                questions.Element("Question").Element("Corrections").Remove();
                // A question without its Corrections element makes the read throw.
                Assert.Throws<NullReferenceException>(() => relu.LoadQuestionsXElement(questions));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LesOperateursDeContenuSontCoherents()
        {
            Base_Contenue vide = null;
            FormuleFixe un = new FormuleFixe() { Latex_Content = "1" };
            FormuleFixe deux = new FormuleFixe() { Latex_Content = "2" };

            // Contents that differ only in Latex_Content, or only in Sujet, compare unequal. Null
            // on either side gives false for == and true for != without throwing, and two nulls
            // are equal.
            Assert.Equal((false, true), (un == deux, un != deux));
            Assert.Equal((false, true), (new Base_Contenue() { Sujet = 1 } == new Base_Contenue(), new Base_Contenue() { Sujet = 1 } != new Base_Contenue()));
            Assert.Equal((false, true, false, true), (vide == un, vide != un, un == vide, un != vide));
            Assert.Equal((true, false), (vide == null, vide != null));
        }
    }
}
