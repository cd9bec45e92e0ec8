using System.Linq;
using CalculMental.Classe;
using Xunit;

namespace CalculMental.Tests
{
    public class ScriptParserTests
    {
        private static void Generer(string script, bool correction = false)
        {
            ScriptParser.TryParseCMScript(script, correction);
            ScriptParser.CreateQuestions(correction);
        }

        private static string Formule(Base_Contenue contenu)
        {
            return Assert.IsType<FormuleFixe>(contenu).Latex_Content;
        }

        [Fact]
        public void UneVariableCalculEstEvalueeDansLaFormuleGeneree()
        {
            Generer(@"<Question Texte=""Calcule"" Nbr=""3"" Temps=""5""/>
<Variable Nom=""A"" Type=""Calcul"" Valeur=""$pgcd(12, 18) * 1.5""/>
<Formule Formule=""A + 1"" FormuleCorrection=""A""/>", true);

            Assert.Equal(3, ScriptParser.QuestionList.Count);
            Question q = ScriptParser.QuestionList[0];
            Assert.Equal(5, q.Temp);
            Assert.Equal("9 + 1", Formule(q.Content[0]));
            Assert.Equal("Calcule", q.Content[0].Texte_Question);
            Assert.Equal("9", Formule(q.Corrections[0]));
        }
    }
}
