using CalculMental.Classe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalculMental.Classe
{
    public static class ScriptParser
    {
        
        public static int Nbr_Question = 10;
        public static int Tps_Question = 20;

        public static bool Nbr_Auto = false;
        public static bool Tps_Auto = false;

        public static int MaxBoucleSize = 500;
        public static int MaxTestDifferentQuestion = 10;

        public static String Txt_Question = "";
        private static readonly string[] ForbiddenVarName = { "NbrSujet", "QuestionID", "QuestionTime" , "Index" , "this"};  

        public static string Path_CM = "";

        public static List<Question> QuestionList = new List<Question>();
        public static List<ScriptNode> NodeList = new List<ScriptNode>();
        public static Dictionary<string,Object> Variables = new Dictionary<string, object>();

        //Generateur Aléatoire pour les variables
        private static readonly Random r = new Random();

        //Prend le script passer en parametre et verifie s'il contient des erreurs puis
        //le passe en paramplus profond du language pour le parser
        public static void TryParseCMScript(string script,bool CorrectionActif = false) {
            if (script.Length == 0) return;
            CheckForError(script);
            // The Auto flags are reset before parsing because Check_Question only ever sets them
            // to true.
            Nbr_Auto = false;
            Tps_Auto = false;
            NodeList = ParseScript(script);
            // A trial generation with index 0 surfaces evaluation errors, such as bad conditions,
            // missing images or unsatisfiable variables, when the script is loaded. Its result is
            // discarded.
            CreateBaseContenue(0, CorrectionActif);
        }

        //Verifie s'il n'y a pas de problème dans le Script avec les ouverture et fermeture de balise ou de texte
        public static void CheckForError(String script)
        {
            //Check les sauts de ligne avant de les remplacer par des espaces
            string[] Lignes = script.Split(new[] { "\r\n" },StringSplitOptions.None);
            //Remplacement des sauts de ligne
            script = script.Replace("\r\n", " ");
            //Cpt pour le nombre de "<" & ">" & "
            int cptOpenBalise = 0;
            int cptCloseBalise = 0;
            int cptSymbole = 0;
            //Si on est dans un texte ou pas
            Boolean inText = false;

            // Angle brackets inside double quotes are ignored so that text such as a condition
            // "a<b" does not count as a tag. Nesting is limited to one open bracket ahead of the
            // closes.
            for (int i = 0; i < script.Length; i++) 
            {
                if (script[i] == '<' && !inText) {
                    cptOpenBalise++;
                    //Si on a eu trop de "<" on envoie une exception
                    if (cptOpenBalise > cptCloseBalise + 1) throw new Exception("Une ouverture de balise est en trop");
                }
                else if (script[i] == '>' && !inText) {
                    cptCloseBalise++;
                    //Si on a eu trop de ">" on envoie une exception
                    if (cptCloseBalise > cptOpenBalise) throw new Exception("Une fermeture de balise est en trop");
                }
                else if (script[i] == '"') {
                    //On change de status pour du texte
                    inText = !inText;
                    cptSymbole++;
                }
            }
            //On controle si on à eu autant de "<" que de ">", si la balise n'est pas bien fermer on obtiendra une erreur ici
            if (cptOpenBalise != cptCloseBalise) {
                throw new Exception("Il manque une fermeture de balise/texte");
            }
            //Controle si les texte sont bien fermé (inText devrait être à 0 ici)
            if (cptSymbole % 2 != 0)
                throw new Exception("Il manque une fermeture de texte ");
        }

        private static List<ScriptNode> ParseScript(String script)
        {
            List<ScriptNode> nodelist = new List<ScriptNode>();
            if (script.Length == 0) return nodelist;
            script = script.Replace("\r\n", " ");
            //Regex pour reconnaitre les balises
            Regex re = new Regex(@"<((.|[\n\r\t])*?)/>");
            MatchCollection match = re.Matches(script);
            int id = 0;
            foreach(Match m in match)
            {
                nodelist.Add(ParseNode(m.Groups[1].Value,id));
                id += 1;
            }
            return nodelist;
        }

        private static ScriptNode ParseNode(string script,int id = 0)
        {
            //Regex pour reconnaitre le mot clé du début de balise
            switch (Regex.Match(script,@"^[^\s]*").Value)
            {
                case "Question":
                    return Check_Question(script,id);
                case "Formule":
                    return Check_Formule(script, id);
                case "Image":
                    return Check_Image(script, id);
                case "Texte":
                    return Check_Texte(script, id);
                case "Variable":
                    return Check_Variable(script, id);
                case "If":
                    return Check_If(script, id);
                case "Else":
                    return new ScriptNode() { Type = NodeType.Else,ID = id };
                case "EndIf":
                    return new ScriptNode() { Type = NodeType.EndIf,ID = id };
                case "EndWhile":
                    return new ScriptNode() { Type = NodeType.EndWhile,ID = id };
                case "While":
                    return Check_While(script, id);
                default:
                    throw new Exception("La balise utilisé n'existe pas");
            }
        }

        //Checkeur d'erreur pour la balise Question
        private static ScriptNode Check_Question(string script, int ID) {
            string text    = "";
            string NbrSuj  = "";
            string TimeSuj = "";
            ScriptNode SN;
            //Regex pour récupéré le texte de la question
            try { if (!Regex.IsMatch(script, @"Texte=""(.*?)""")) throw new Exception(); text = Regex.Match(script, @"Texte=""(.*?)""").Groups[1].Value; }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("L'énoncée de la question n'est pas bien définie"); }
            //Regex Pour récupéré le parametre d'Auto ou la valeur de la question
            try { if (!Regex.IsMatch(script, @"Nbr=""(.*?)""")) throw new Exception(); NbrSuj = Regex.Match(script, @"Nbr=""(.*?)""").Groups[1].Value; if (NbrSuj == "Auto") Nbr_Auto = true; }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("Le nombre de question n'est pas bien définie"); }
            //Regex pour récupéré le parametre d'Auto ou la valeur de du temps des questions
            try { if (!Regex.IsMatch(script, @"Temps=""(.*?)""")) throw new Exception(); TimeSuj = Regex.Match(script, @"Temps=""(.*?)""").Groups[1].Value; if (TimeSuj == "Auto") Tps_Auto = true; }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("Le temps de la question n'est pas bien définie"); }

            SN = new ScriptNode()
            {
                Type = NodeType.Question,
                Texte = text,
                Nbr   = NbrSuj,
                Temps = TimeSuj, 
                ID = ID
            };

            return SN;

        }

        //Checkeur d'erreur pour la balise Formule
        private static ScriptNode Check_Formule(string script, int ID) 
        {

            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            QuestionType Q_t = QuestionType.None;
            QuestionType C_t = QuestionType.None;
            string F_q = "";
            string F_c = "";
            ScriptNode SN;

            //Essai de récupéré les éléments de la Formule pour la question
            //Le paramètre Formule est obligatoire c'est pourquoi on ne check pas son présence ici
            //On renvoie une exception vers le haut s'il y a une erreur de syntaxe dans la requète regex
            try {
                // When the Formule attribute is absent, C_t is set only to demand
                // FormuleCorrection next. When it is present, Q_t records that a question part
                // exists.
                if (!Regex.IsMatch(script, @"Formule=""(.*?)""")) {
                    C_t = QuestionType.Formule;
                }
                else { F_q = Regex.Match(script, @"Formule=""(.*?)""").Groups[1].Value; Q_t = QuestionType.Formule; }
            }
            //Si on obtient une exception lors de la récup de la formule, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("La formule n'est pas bien définie"); }

            //Essai de récupéré les éléments de la Formule pour la correction
            //On check sa présence si la valeur de C_t est un Formule cela voudra dire que le parametre Formule n'existe pas
            try {
                // The empty-message exception signals that neither attribute exists and is
                // translated in the catch. Having only FormuleCorrection, or both, sets Correction
                // to Formule, the field the generator tests for the correction part.
                if (!Regex.IsMatch(script, @"FormuleCorrection=""(.*?)""") && C_t == QuestionType.Formule) throw new Exception("");
                if (Regex.IsMatch(script, @"FormuleCorrection=""(.*?)""")) { F_c = Regex.Match(script, @"FormuleCorrection=""(.*?)""").Groups[1].Value; C_t = QuestionType.Formule; }
            }
            //Si on obtient une exception lors de la récup de la formule correction, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception ex) { if (ex.Message == "") throw new Exception("La balise Formule ne contient aucun paramètre"); throw new Exception("La formule de correction n'est pas bien définie"); }

            SN = new ScriptNode()
            {
                Type = NodeType.Formule,
                Correction = C_t,
                Question = Q_t,
                Formule = F_q,
                FormuleCorrection = F_c,
                ID = ID
            };

            return SN;
        }

        //Checkeur d'erreur pour la balise Image
        private static ScriptNode Check_Image(string script, int ID)
        {
            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            QuestionType Q_t = QuestionType.None;
            QuestionType C_t = QuestionType.None;
            String I_q = "";
            String I_c = "";

            ScriptNode SN;

            //Essai de récupéré les éléments de la Formule pour la question
            //Le paramètre Formule est obligatoire c'est pourquoi on ne check pas son présence ici
            try {
                // This follows the same attribute pattern as Check_Formule. The Nom pattern also
                // matches inside "NomCorrection", so a tag with only NomCorrection takes
                // NomCorrection's value as I_q.
                if (!Regex.IsMatch(script, @"Nom=""(.*?)""")) {
                    C_t = QuestionType.Image;
                }
                else { I_q = Regex.Match(script, @"Nom=""(.*?)""").Groups[1].Value; Q_t = QuestionType.Image; }
            }
            //Si on obtient une exception lors de la récup de l'image, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("L'image demandé n'existe pas ou son nom est mal définie"); }

            //Essai de récupéré les éléments de la Image pour la correction
            //On check sa présence si la valeur de C_t est un Image cela voudra dire que le parametre Nom n'existe pas
            try {
                if (!Regex.IsMatch(script, @"NomCorrection=""(.*?)""") && C_t == QuestionType.Image) throw new Exception("");
                if (Regex.IsMatch(script, @"NomCorrection=""(.*?)""")) { I_c = Regex.Match(script, @"NomCorrection=""(.*?)""").Groups[1].Value; C_t = QuestionType.Image; }
            }
            //Si on obtient une exception lors de la récup de l'image correction, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception ex) { if (ex.Message == "") throw new Exception("La balise Image ne contient aucun paramètre"); throw new Exception("L'image de correction demandé n'existe pas ou son nom est mal définie"); }

            SN = new ScriptNode()
            {
                Type = NodeType.Image,
                Correction = C_t,
                Question = Q_t,
                ImageName = I_q,
                ImageCorrectionName = I_c,
                ID = ID
            };

            return SN;
        }
        //Checkeur d'erreur pour la balise Texte
        private static ScriptNode Check_Texte(String script,int ID)
        {
            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            QuestionType Q_t = QuestionType.None;
            QuestionType C_t = QuestionType.None;
            String T_q = "";
            String T_c = "";
            ScriptNode SN;

            //Essai de récupéré les éléments de la Texte pour la question
            //Le paramètre Nom est obligatoire c'est pourquoi on ne check pas son présence ici
            try {
                // The TexteQuestion and TexteCorrection attributes follow the same pairing rule as
                // Formule and FormuleCorrection.
                if (!Regex.IsMatch(script, @"TexteQuestion=""(.*?)""")) {
                    C_t= QuestionType.Texte;
                }
                else { T_q = Regex.Match(script, @"TexteQuestion=""(.*?)""").Groups[1].Value; Q_t = QuestionType.Texte; }
            }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("Le texte est mal définie"); }

            //Essai de récupéré les éléments du Texte pour la correction
            //On check sa présence si la valeur de C_t est un Texte cela voudra dire que le parametre TexteQuestion n'existe pas
            try {
                if (!Regex.IsMatch(script, @"TexteCorrection=""(.*?)""") && C_t == QuestionType.Texte) throw new Exception("");
                if (Regex.IsMatch(script, @"TexteCorrection=""(.*?)""")) { T_c = Regex.Match(script, @"TexteCorrection=""(.*?)""").Groups[1].Value; C_t = QuestionType.Texte; }
            }
            //Si on obtient une exception lors de la récup du texte correction, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception ex) { if (ex.Message == "") throw new Exception("La balise Texte ne contient aucun paramètre"); throw new Exception("Le texte de correction est mal définie"); }


            SN = new ScriptNode()
            {
                Type = NodeType.Texte,
                Correction = C_t,
                Question = Q_t,
                TexteQuestion = T_q,
                TexteCorrection = T_c,
                ID = ID
            };
            return SN;
        }
        //Checkeur d'erreur pour la balise Variable
        private static ScriptNode Check_Variable(String script, int ID)
        {
            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            //Et controle sur la présence des parametres obligatoire
            //Variable obligatoire pour le type 
            if (!Regex.IsMatch(script, @"Nom=""(.*?)""")) throw new Exception("La nom de la variable n'est pas bien définie");
            String N        = Regex.Match(script, @"Nom=""(.*?)""").Groups[1].Value;
            //Vérification si la variable en cours de définition n'utilise pas des noms de variable réservé
            if (ForbiddenVarName.Contains(N)) throw new Exception("Ce nom de variables n'est pas autorisé " + N);
            //Variable obligatoire pour le type 
            if (!Regex.IsMatch(script, @"Type=""(.*?)""")) throw new Exception("Le type de la variable n'est pas bien définie "+N);
            String Ty       = Regex.Match(script, @"Type=""(.*?)""").Groups[1].Value;
            //Variable obligatoire pour la valeur 
            if (!Regex.IsMatch(script, @"Valeur=""(.*?)""")) throw new Exception("La valeur de la variable n'est pas bien définie "+ N);
            String Valeur   = Regex.Match(script, @"Valeur=""(.*?)""").Groups[1].Value;
            String Param;
            //Le paramètre n'est pas obligatoire il sert à conditionné la valeur pour changer de valeur.
            try { Param    = Regex.Match(script, @"Param=""(.*?)""").Groups[1].Value; } catch (Exception) { throw new Exception("Les paramètres de la variable n'est pas bien définie " + N); }

            ScriptNode SN = new ScriptNode()
            {
                Type = NodeType.Variable,
                Name = N,
                VarType = Ty,
                Value = Valeur,
                Param = Param,
                ID = ID
            };

            return SN;
        }
        //Checkeur d'erreur pour la balise If
        private static ScriptNode Check_If(String script, int ID)
        {
            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            //Et controle sur la présence des parametres obligatoire
            String Cond;
            try { if (!Regex.IsMatch(script, @"Condition=""(.*?)""")) throw new Exception(); Cond = Regex.Match(script, @"Condition=""(.*?)""").Groups[1].Value; }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("La Condition n'est pas bien définie n'est pas bien définie"); }

            ScriptNode SN = new ScriptNode()
            {
                Type = NodeType.If,
                Condition = Cond,
                ID = ID
            };

            return SN;

        }
        //Checkeur d'erreur pour la balise While
        private static ScriptNode Check_While(String script, int ID)
        {
            //Initialisation des variable qui seront utilisé pour contenir les données récupéré de la balise
            //Et controle sur la présence des parametres obligatoire
            String Cond;
            //Essai de récupéré les éléments de la Texte pour la question
            //Le paramètre Nom est obligatoire c'est pourquoi on ne check pas son présence ici
            try { if (!Regex.IsMatch(script, @"Condition=""(.*?)""")) throw new Exception(); Cond = Regex.Match(script, @"Condition=""(.*?)""").Groups[1].Value; }
            //Si on obtient une exception lors de la récup du texte, on peut en déduire qu'il doit manquer un 
            //paramètre ou que celui ci n'est pas bien écrit.
            catch (Exception) { throw new Exception("La Condition n'est pas bien définie n'est pas bien définie"); }

            ScriptNode SN = new ScriptNode()
            {
                Type = NodeType.While,
                Condition = Cond,
                ID = ID
            };

            return SN;

        }

        public static void CreateQuestions(bool Correction = false)
        {
            //List pour garder en mémoire les bases de contenue 
            List<Base_Contenue> BCs = new List<Base_Contenue>();
            //Liste temp de correction
            List<Base_Contenue> C_BCs = new List<Base_Contenue>();
            //Compteur pour le test de la List BC
            int TreatedQuestion = 0;
            //Variable pour savoir si les BC généré sont différent des anciennes générés
            Boolean Different = false;
            //Pour chaque question définie on vas générer une base de contenue
            for (int i = 0; i < Nbr_Question; i++)
            {

                //Remise de base sur les deux compteurs
                TreatedQuestion = 0;
                Different = false;

                //Variable pour savoir si une nouvelle question a du être généré ou pas.
                Base_Contenue[] BC = new Base_Contenue[1];
                //D'abord on test si la base généré avec l'index i n'existe pas dans la liste.
                //La variable Test représente le nombre de tests qu'on lance en renérant le prochain Base_Contenue
                while (TreatedQuestion < MaxTestDifferentQuestion && !Different)
                {
                    //Par défaut il sont différent sauf si il l'on repasse a + de MaxTestDifferentQuestion
                    //la fonction ressort
                    Different = true;
                    //On créer la base de contenue de la question prochaine question
                     BC = CreateBaseContenue(i,Correction);
                    //Check si les questions générées ne sont pas encore présent dans List
                    foreach (Base_Contenue bc in BCs)
                        Different = (bc != BC[0]) & Different;
                    //On rajoute 1 au compteur du nombre de tests lancé
                    TreatedQuestion += 1;
                }
                //On rajoute la base de contenue à la liste
                BCs.Add(BC[0]);
                if (Correction)
                {
                    C_BCs.Add(BC[1]);
                }
            }

            //On remet à zero la list des questions
            QuestionList.Clear();
            //Ensuite on vas générer les 4 possibilité pour chaque question
            for (int i = 0; i < Nbr_Question; i++)
            {
                Question q = new Question() { Temp = Tps_Question };
                q.Content.Add(BCs[i]);
                // Each question shows four rotations of the same list, offset by 0, half, three
                // quarters and a quarter of Nbr_Question. With 10 questions and i = 0, it uses
                // indices 0, 5, 7 and 2. Integer division means small counts repeat, for example 1
                // question gives 0, 0, 0, 0.
                q.Content.Add(BCs[(i + Nbr_Question / 2) % Nbr_Question]);
                q.Content.Add(BCs[(i + 3 * Nbr_Question / 4) % Nbr_Question]);
                q.Content.Add(BCs[(i + Nbr_Question / 4) % Nbr_Question]);
                if (Correction)
                {
                    q.Corrections.Add(C_BCs[i]);
                    q.Corrections.Add(C_BCs[(i + Nbr_Question / 2) % Nbr_Question]);
                    q.Corrections.Add(C_BCs[(i + 3 * Nbr_Question / 4) % Nbr_Question]);
                    q.Corrections.Add(C_BCs[(i + Nbr_Question / 4) % Nbr_Question]);
                }
                    
                QuestionList.Add(q);
            }
        }


        public static Base_Contenue[] CreateBaseContenue(int index, Boolean Correction = false)
        {
            //Initialisation des variables
            Base_Contenue BC = new Base_Contenue();
            Base_Contenue C_BC = new Base_Contenue();
            Stack<string> IfStack = new Stack<string>();
            ExpressionEvaluation.ExpressionEval Eval = new ExpressionEvaluation.ExpressionEval();
            string EnoncerQuestion = "";
            bool GenerationActiv = true;
            int cptWhile = 0;

            //On reset les variables crée
            Variables.Clear();
            Variables.Add("QuestionID", index.ToString());

            //Pour chaque ScriptNode dans la list on écrit une partie de la question
            //On a pas utilisé de foreach car un While revient en arrière dans la list
            //Chaque passage travaille sur un clone de la node : les variables y sont remplacées
            //par leur valeur du moment, sans toucher à NodeList
            for(int i = 0;i < NodeList.Count; i++)
            {
                ScriptNode node = (ScriptNode)NodeList[i].Clone(); 

                //Si on est en présence d'un if on controle si l'on doit generer le code
                if (node.Type == NodeType.If)
                {
                    // An If inside a disabled block pushes a neutral "If" marker without
                    // evaluating its condition. This keeps the stack balanced so the matching
                    // EndIf pops it without turning generation back on.
                    if (!GenerationActiv) IfStack.Push("If");
                }
                else if(node.Type == NodeType.While)
                { 
                    // A While inside a disabled block pushes a plain "While"+i marker without
                    // evaluating its condition. Its EndWhile pops it without jumping back, since
                    // generation is still off there.
                    if (!GenerationActiv) IfStack.Push("While"+i);
                }
                //Si le if n'a une condition vrai on savoir si le code suivant devait être générer ou pas
                //Si on as eu un if sur off qui dois retourné à la normal on enléve le flag OFF pour qu'il soit activer
                else if (node.Type == NodeType.EndIf)
                {
                    //On controle que le endIf corresponde bien à un des deux If
                    //En cas d'erreur sa levera une exception à la fermeture de la fonction
                    String endIf = IfStack.Pop();
                    // Only a matching "IfOff" re-enables generation. Any other marker than "If"
                    // means the blocks are crossed, for example an EndIf closing a While, and this
                    // throws. An EndIf with an empty stack throws from Pop.
                    if(endIf == "IfOff") GenerationActiv = true; else if (endIf != "If") throw new Exception("Problème avec les block de fin de If;While;...");
                }
                //Si le if n'a pas une condition vrai on savoir si le code suivant devait être générer ou pas
                else if (node.Type == NodeType.Else)
                {
                    //Dépilons le dernier if utilisé pour regardé si il était On ou Off
                    String Else = IfStack.Pop();
                    //Si il était off on remet la génération on
                    if(Else == "IfOff")
                    {
                        //Remettons le if avant de savoir si il est on ou off il faut le et le récupérer
                        IfStack.Push("If");
                        // This pops the "If" that was just pushed, so Else always equals "If" here
                        // and generation is always set back on. The marker is then pushed back so
                        // the EndIf still finds an entry.
                        Else = IfStack.Pop();
                        //Si il n'en été pas n'était pas le off on doit le remettre sur ON
                        if (Else != "IfOff") GenerationActiv = true;
                        //Pour le dépilé de son endroit on le remet aussi sur la pile
                        IfStack.Push(Else);
                    }
                    //Si il n'est pas off c'est qu'il est On donc on le mets Off
                    //Si ce n'est ni on n'off sa levera une exception à la fermeture de la fonction
                    //Un If dans un bloc désactivé garde son marqueur neutre : la génération reste Off
                    else
                    {
                        if (Else != "If") throw new Exception("Problème avec les block de fin de If;While;...");
                        if (!GenerationActiv) { IfStack.Push("If"); continue; }
                        IfStack.Push("IfOff");
                        GenerationActiv = false;
                    }
                }
                else if (node.Type == NodeType.EndWhile)
                {
                    //On controle que le endIf corresponde bien à un des deux If
                    //En cas d'erreur sa levera une exception à la fermeture de la fonction
                    String endWhile = IfStack.Pop();
                    if( endWhile == "WhileOff") GenerationActiv = true;
                    else
                    {
                        if (!endWhile.StartsWith("While")) throw new Exception("Problème avec les block de fin de If;While;...");
                        //Un While dans un bloc désactivé se ferme sans revenir en arrière
                        if (!GenerationActiv) continue;
                        // Jumps back to the While node. The stack entry holds "While" plus the
                        // node index, for example "While7" yields 7, and the -1 makes up for the
                        // loop's i++, so the condition is evaluated again at node 7.
                        i = int.Parse(endWhile.Substring(5)) - 1;
                        // cptWhile counts every backward jump in this call across all loops, not
                        // per loop. It resets only on the next CreateBaseContenue call.
                        cptWhile++;
                        // The loop runs at most MaxBoucleSize + 1 passes before this throws. With
                        // the default of 500, the 501st jump back raises the error.
                        if (MaxBoucleSize < cptWhile) throw new Exception("La boucle while à dépasser le nombre maximum de boucle autorisé");
                        continue;
                    }
                }

                //Si la partie est désactivé on vas pas généré le node actuelle (Code derrière un If à false || Code derrière Else du if à true)
                if (!GenerationActiv) continue;

                //Avant de traiter le node nous devons faire attention que tous les variables custom sont bien pris en compte
                //Puisque les variables sont stocker dans un dictionnaire on boucle dessus pour remplacer par la valeur voulu
                foreach (KeyValuePair<String,Object> entry in Variables)
                {
                    node.Nbr                   = Regex.Replace(node.Nbr                  , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Temps                 = Regex.Replace(node.Temps                , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Value                 = Regex.Replace(node.Value                , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Param                 = Regex.Replace(node.Param                , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Formule               = Regex.Replace(node.Formule              , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.FormuleCorrection     = Regex.Replace(node.FormuleCorrection    , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Texte                 = Regex.Replace(node.Texte                , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.Condition             = Regex.Replace(node.Condition            , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.ImageName             = Regex.Replace(node.ImageName            , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.ImageCorrectionName   = Regex.Replace(node.ImageCorrectionName  , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.TexteQuestion         = Regex.Replace(node.TexteQuestion        , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());
                    node.TexteCorrection       = Regex.Replace(node.TexteCorrection      , @"\b(" + entry.Key + ")" + @"\b", entry.Value.ToString());

                }

                //Si la node est un if il faut controler si elle doit êtres generée ou pas 
                if (node.Type == NodeType.If)
                {
                    //On veux évaluer le contenue de Condition
                    Eval.Expression = node.Condition;
                    //On vas controler la condition du if pour généré ou pas la suite de la question
                    //Si il y a une érreur dans les arguments passé à la fonction le if vas générer une exception
                    try
                    {
                        //Si la condition ci dessous est vrai on veux pas le code quelle l'englobe soit généré
                        //Si l'autre condition est vrai alors on connait pas l'état préalable de la géneration, on on la stocke dans
                        //IfSatck pour s'en souvenir plus tard
                        if (!((Boolean)Eval.Evaluate()) & GenerationActiv)
                        {
                            GenerationActiv = false;
                            IfStack.Push("IfOff");

                        } else IfStack.Push("If"); 
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine(e.Message);
                        // This reports the raw condition of NodeList next to the one after
                        // variable substitution.
                        throw new Exception("Problème de condition avec un IF " + NodeList[i].Condition + " Evaluate :"+ node.Condition);
                    }
                }
                //Si la node est un while il faut controler si elle doit êtres generée ou pas
                //Dans les grande ligne c'est la même chose que le if
                else if (node.Type == NodeType.While)
                {
                    Eval.Expression = node.Condition;
                    try
                    {
                        if (!((Boolean)Eval.Evaluate()) & GenerationActiv)
                        {
                            GenerationActiv = false;
                            IfStack.Push("WhileOff");
                        }
                        else IfStack.Push("While"+i);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        throw new Exception("Problème de condition avec un IF ");
                    }
                }
                //La balise Image include du formatage et des controles difference entre la question et la correction
                else if (node.Type == NodeType.Image)
                {
                    // On these content nodes, Question marks the question part and Correction the
                    // correction part. The later node of the same kind overwrites BC, so the last
                    // active content tag wins.
                    if (node.Question == QuestionType.Image)
                    {
                        // Image files are looked up under Path_CM + "/Image/" + name. A missing
                        // file aborts the whole generation instead of skipping the node.
                        if (File.Exists(ScriptParser.Path_CM + "/Image/" + node.ImageName))
                            BC = new ImageFixe() { Texte_Question = EnoncerQuestion, Name = node.ImageName, Sujet = 1 };
                        else throw new Exception("Le fichier image " + node.ImageName + " n'existe pas " + ScriptParser.Path_CM);
                    }
                    
                    if (Correction && node.Correction == QuestionType.Image)
                    {
                        if (File.Exists(ScriptParser.Path_CM + "/Image/" + node.ImageCorrectionName))
                            C_BC = new ImageFixe() { Texte_Question = EnoncerQuestion, Name = node.ImageCorrectionName, Sujet = 1 };
                        else throw new Exception("Le fichier image " + node.ImageCorrectionName + " n'existe pas (Correction) " + ScriptParser.Path_CM);
                    }

                }
                //La balise Question sert a générer l'énoncer de la question et le nombre de question à généré et le temps par question
                else if (node.Type == NodeType.Question)
                {
                    EnoncerQuestion = node.Texte;
                    // The counts are read only when not "Auto". int.Parse throws on text that is
                    // not an integer after substitution.
                    if(!Nbr_Auto)Nbr_Question = int.Parse(node.Nbr);
                    if(!Tps_Auto)Tps_Question = int.Parse(node.Temps);
                    //On ajoute le nombre de question par sujet et le temps par question aux variables disponible pour l'auteur
                    Variables.Add("NbrSujet", Nbr_Question.ToString());
                    Variables.Add("QuestionTime", Tps_Question.ToString());
                }
                //La balise Formule sert à afficher un formule mathématique Latex test
                else if (node.Type == NodeType.Formule)
                {
                    if (node.Question == QuestionType.Formule)
                    {
                        BC = new FormuleFixe() { Texte_Question = EnoncerQuestion, Latex_Content = node.Formule, Sujet = 1 };
                    }
                    if (Correction && node.Correction == QuestionType.Formule)
                    {
                        C_BC = new FormuleFixe() { Texte_Question = EnoncerQuestion, Latex_Content = node.FormuleCorrection, Sujet = 1 };
                    }
                }
                //La balise Texte sert à afficher un text
                else if (node.Type == NodeType.Texte)
                {
                    if (node.Question == QuestionType.Texte)
                    {
                        BC = new TexteFixe() { Texte_Question = EnoncerQuestion, Texte = node.TexteQuestion, Sujet = 1 };   
                    }
                    if (Correction && node.Correction == QuestionType.Texte)
                    {
                        Console.WriteLine(node.TexteCorrection);
                        C_BC = new TexteFixe() { Texte_Question = EnoncerQuestion, Texte = node.TexteCorrection, Sujet = 1 };
                    }

                }
                //La balise variable sert à déclarer une variable customisé crée par l'auteur
                else if (node.Type == NodeType.Variable)
                {
                    //Pour les variables on les stocks dans un dictionnaire comme ça plus besoin de les calculé dés qu'on les appelle
                    if (Variables.ContainsKey(node.Name))
                    {
                        Variables[node.Name] = GenerateValueVariable(node); 
                    }
                    else Variables.Add(node.Name, GenerateValueVariable(node));
                }
                //Le reste des balises sont vide anodin puisque traité plus haut dans la fonction
            }

            //On return un tableau de Query où les deux premiers éléments représente la question
            //et la correction en seconde position si celle ci est existante
            if (Correction) return new Base_Contenue[] { BC, C_BC };
            else return new Base_Contenue[] { BC};
        }

        //Fonction pour générer la valeur des variables custom
        public static String GenerateValueVariable(ScriptNode sn)
        {
            if(sn.VarType == VariableType.Calcul.ToString())
            {
                //On change le signe . vers , au cas où la chaine de caractère de la formule générer n'est pas en Francais en Anglais
                String eval = sn.Value;
                // The decimal point is turned into a comma before evaluation. For example, "1.5*2"
                // is evaluated as "1,5*2".
                eval = eval.Replace('.', ',');
                try
                {
                    return ExpressionEvaluation.ExpressionEval.Evaluate(eval).ToString();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    throw new Exception("Problème de parametre ou valeur avec la variable " + sn.Name + " Calcul : "+eval);
                }
            }
            else if(sn.VarType == VariableType.Entier.ToString())
            {
                //On check si la valeurs des entiers n'est pas du type [x,y] pour pouvoir prendre l'autre partie
                //Des entiers généré
                if(sn.Value[0] == '[' && sn.Value[sn.Value.Length - 1] == ']')
                {
                    //On check les valeurs séparé dans les crochets
                    String substr = sn.Value.Substring(1, sn.Value.Length - 2);
                    String[] val = substr.Split(',');
                    int min = 0, max = 0;
                    bool Error = !int.TryParse(val[0],out min);
                    Error = !int.TryParse(val[1], out max) | Error;
                    if (Error) throw new Exception("La valeur de la variable " + sn.Name + " n'est pas bien définie");
                    //Si il n'y a pas de paramètre on retourne une valeur au hasard entre min et max
                    if(sn.Param == "")
                    {
                        // The upper bound of Next is exclusive, so max+1 makes max reachable.
                        // "[1,10]" gives 1 to 10 inclusive. max < min throws from Next.
                        return r.Next(min,max+1).ToString();
                    }
                    //Sinon on fait tourné tout les valeurs possibles avec les contraintes demandé en paramètre de la variables
                    //On check que n'importe quel variable pourra satisfaire les conditions
                    //Sinon on renvoie une exception
                    else
                    {
                        String param = sn.Param;
                        String par;
                        ExpressionEvaluation.ExpressionEval EE = new ExpressionEvaluation.ExpressionEval();
                        // Every candidate is tried in random order, and the first one whose Param
                        // evaluates to true is returned. In the Param, the variable name and
                        // "this" stand for the candidate, and Index is its offset from min. For
                        // "[5,9]", 7 has Index 2. Range throws when max < min.
                        List<int> numbers = Enumerable.Range(min, max - min + 1).ToList();
                        Shuffle(numbers);
                        foreach (int e in numbers)
                        {
                            par = Regex.Replace(param, @"("+sn.Name + @")\b", e.ToString());
                            Console.WriteLine(par);
                            // "this" is replaced after the variable name. A variable cannot be
                            // named "this" because it is reserved.
                            par = Regex.Replace(par, @"(this)\b", e.ToString());
                            Console.WriteLine(par);
                            par = Regex.Replace(par, @"(Index)\b", (e-min).ToString());
                            Console.WriteLine(par);
                            EE.Expression = par;
                            try
                            {
                                if ((Boolean)EE.Evaluate())
                                {
                                    return e.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                throw new Exception("Problème de parametre ou valeur avec la variable " + sn.Name);
                            }
                        }
                        throw new Exception("Impossible de satisfaire les parametre de la variable "+sn.Name);

                    }
                }
                //Sinne on renvoie une exception
                else
                {
                    throw new Exception("Le format de valeur de la variable " + sn.Name + " n'est pas correct");
                }
            }
            else if (sn.VarType == VariableType.Tableau.ToString())
            {
                //On check si la valeurs des tableau n'est pas du type [x,...,z] pour pouvoir l'élément interposé
                // Dans les tableaux
                if (sn.Value[0] == '[' && sn.Value[sn.Value.Length - 1] == ']')
                {
                    //On split tous les éléments séparé par les virgules dans le tableau
                    String substr = sn.Value.Substring(1, sn.Value.Length - 2);
                    List<String> val = substr.Split(',').ToList<String>();
                    //Si la list est vide on renvoie un exception
                    if (val.Count == 0) throw new Exception("Le tableau de valeur de la variable " + sn.Name + " est vide");
                    //Si il n'y a pas de paramètre on retourne une valeur au hasard dans la liste
                    int RndI;
                    if (sn.Param == "")
                    {
                        // Non-negative Next() modulo Count picks an index. The slight bias toward
                        // low indices is negligible for short lists.
                        RndI = r.Next() % val.Count;
                       return val[RndI].ToString();
                    }
                    //Sinon on fait tourné tout les valeurs possibles avec les contraintes demandé en paramètre de la variables
                    //On check que n'importe quel variable pourra satisfaire les conditions
                    //Sinon on renvoie une exception
                    else
                    {
                        String param = sn.Param;
                        String par;
                        ExpressionEvaluation.ExpressionEval EE = new ExpressionEvaluation.ExpressionEval();
                        List<String> TabContent = new List<string>(val);
                        Shuffle(TabContent);
                        foreach (String e in TabContent)
                        {
                            par = Regex.Replace(param, @"(" + sn.Name + @")\b", e.ToString());
                            // IndexOf returns the first occurrence, so a duplicated value always
                            // reports its first position as Index.
                            par = Regex.Replace(par, @"(Index)\b", val.IndexOf(e).ToString());
                            EE.Expression = par;
                            try
                            {
                                if ((Boolean)EE.Evaluate())
                                {
                                    return e.ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                throw new Exception("Problème de parametre ou valeur avec la variable " + sn.Name);
                            }
                        }
                        throw new Exception("Impossible de satisfaire les parametre de la variable " + sn.Name);

                    }
                }
                else
                {
                    throw new Exception("Le format de valeur de la variable " + sn.Name + " n'est pas correct");
                }
            }
            else if(sn.VarType == VariableType.TableauIndex.ToString())
            {
                //On check si les valeurs sont bien itérable
                if (sn.Value[0] == '[' && sn.Value[sn.Value.Length - 1] == ']')
                {
                    String substr = sn.Value.Substring(1, sn.Value.Length - 2);
                    List<String> val = substr.Split(',').ToList<String>();
                    //Si la liste est vide on renvoie  un exception
                    if (val.Count == 0) throw new Exception("Le tableau de valeur de la variable " + sn.Name + " est vide");
                    //On controle si le paramètre est pas vide
                    if(sn.Param == "")
                    {
                        throw new Exception("Pour un TableauIndex le parametre ne peut pas être vide");
                    }
                    //On controle si le paramètre est un entier
                    Int32 p;
                    // For TableauIndex, Param is the zero-based index itself after substitution.
                    // For example, Value "[a,b,c]" with Param "1" gives "b".
                    if (!Int32.TryParse(sn.Param, out p)) throw new Exception("Le parametre de la variable "+sn.Name+" de type TableauIndex n'est pas un entier");
                    //Si il est un entier mais se trouve dans la liste renvoie l'élément dans la liste ou si l'index est inférieur à zero
                    //On fait une exception
                    if (p < 0 || p >= val.Count) throw new Exception("L'index spécifier pour " + sn.Name + " de type TableauIndex est hors limites");
                    return val[p].ToString();
                }
                else
                {
                    throw new Exception("Le format de valeur de la variable " + sn.Name + " n'est pas correct");
                }
            }
            else if(sn.VarType == VariableType.Texte.ToString())
            {
                return sn.Value;
            }
            // An unknown VarType yields an empty string instead of an error.
            return "";
        }

        //Fonction pour mélanger les tableaux list<T>
        private static void Shuffle<T>(IList<T> list)
        {
            // The shuffle draws its indexes from this Random, seeded from the list's hash code. Any
            // list size is handled.
            Random r = new Random(list.GetHashCode());
            int n = list.Count;
            while (n > 1)
            {
                // k is taken from the whole range 0..n-1 before n is decremented, so the last
                // unshuffled slot can swap with itself. This is the Fisher-Yates step that moves
                // element k to position n-1.
                int k = r.Next(n);
                n--;
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }




    }

    //Les nodes de la script sont split en liste pour les rendre plus facile 
    //à modifier durant la création des Bases de Contenue
    public class ScriptNode : System.ICloneable
    {
        public NodeType Type;
        public int ID;


        public QuestionType Question = QuestionType.None;
        public QuestionType Correction = QuestionType.None;
        public string Name = "";
        public string VarType = "";
        public string Value = "";
        public string Param = "";
        public string Formule = "";
        public string FormuleCorrection = "";
        public string ImageName = "";
        public string ImageCorrectionName = "";
        public string TexteQuestion = "";
        public string TexteCorrection = "";
        public string Texte = "";
        public string Nbr = "";
        public string Temps = "";
        public string Condition = "";

        /// <summary>
        /// Strings are immutable and fields are reassigned rather than mutated, so the copy shares
        /// the same strings and stays independent.
        /// </summary>
        public object Clone()
        {
            ScriptNode CNode = new ScriptNode()
            {
                Type = Type,
                ID = ID,
                Question            = Question,
                Correction          = Correction,
                Name                = Name,
                VarType             = VarType,
                Value               = Value,
                Param               = Param,
                Formule             = Formule,
                FormuleCorrection   = FormuleCorrection,
                ImageName           = ImageName,
                ImageCorrectionName = ImageCorrectionName,
                TexteQuestion       = TexteQuestion,
                TexteCorrection     = TexteCorrection,
                Texte               = Texte,
                Nbr                 = Nbr,
                Temps               = Temps,
                Condition           = Condition
            };
            return CNode;
        }
    }

}
