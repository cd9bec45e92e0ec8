// Stand-in for the ExpressionEvaluation library that the script engine (Classe/ScriptParser.cs)
// calls, which no registry serves. The work is handed to CodingSeb.ExpressionEvaluator; this file
// only adds the script help's two functions, $pgcd and $iifs, and the decimal comma.
using System;
using System.Text.RegularExpressions;
using CodingSeb.ExpressionEvaluator;

namespace ExpressionEvaluation
{
    public class ExpressionEval
    {
        public string Expression { get; set; }

        public static object Evaluate(string expression)
        {
            return new ExpressionEval() { Expression = expression }.Evaluate();
        }

        /// <summary>
        /// A comma between two digits is a decimal point ("1,5"), while ", " separates the
        /// arguments of a function. A '$' before a function name marks the call: $pgcd(a, b).
        /// </summary>
        public object Evaluate()
        {
            string expression = Regex.Replace(Expression, @"(?<=\d),(?=\d)", ".");
            expression = Regex.Replace(expression, @"\$(\w+)\(", "$1(");

            ExpressionEvaluator evaluator = new ExpressionEvaluator();
            evaluator.EvaluateFunction += Evaluator_EvaluateFunction;
            return evaluator.Evaluate(expression);
        }

        private static void Evaluator_EvaluateFunction(object sender, FunctionEvaluationEventArg e)
        {
            if (e.Name == "pgcd")
            {
                // Plus grand commun diviseur par l'algorithme d'Euclide, toujours positif.
                long a = Convert.ToInt64(e.EvaluateArg(0));
                long b = Convert.ToInt64(e.EvaluateArg(1));
                while (b != 0)
                {
                    long reste = a % b;
                    a = b;
                    b = reste;
                }
                e.Value = (int)Math.Abs(a);
            }
            else if (e.Name == "iifs")
            {
                // Seule la condition est évaluée : le texte choisi (souvent du LaTeX) est rendu tel
                // qu'il est écrit.
                e.Value = (bool)e.EvaluateArg(0) ? e.Args[1].Trim() : e.Args[2].Trim();
            }
        }
    }
}
