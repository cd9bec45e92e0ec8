/*
 * Models a mental-calculation set as its settings plus a list of questions, and turns each part
 * into XML and back. GetXElement and LoadXElement carry only the settings, inside a DATA element,
 * while GetQuestionsXElement and LoadQuestionsXElement carry the questions on their own, so a full
 * reload calls both. Each Question holds two lists of Base_Contenue items, and on load the item's
 * Type attribute picks the subclass to build. When IsScripted is set, NbrQuestion counts questions
 * by parsing Script through ScriptParser's static state instead of reading the stored list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CalculMental.Classe
{
    /// <summary>
    /// Adds a message string to every CM setting and to the question list it inherits.
    /// </summary>
    public class ErrorCM : CM
    {
        public string message = "";

        public ErrorCM()
        {
        }
    }

    /// <summary>
    /// Settings fields are written by GetXElement, while Questions, PathInfo and NameChanged are
    /// left out of that element.
    /// </summary>
    public class CM
    {
        public string Version = "1.0";
        public string Nom = "CM 1";
        public int Sujet = 1;
        public string SousTitre = "Calcul Mental n°";
        public string MessageFin = "C'est Terminé";
        public string Auteur = "";
        /// <summary>
        /// GetXElement writes DateTime.Now rather than this field, so Update only holds a stored
        /// time after LoadXElement has read it.
        /// </summary>
        public DateTime Update;
        public bool VisibilitéTemps = true;
        public int IndicateurTemps = 0;
        public bool Décompte = true;
        public bool Correction = false;
        /// <summary>
        /// The default script is one Question line asking for 10 questions with Temps set to Auto.
        /// </summary>
        public string Script = "<Question Texte=\"Effectuer le calcul suivant :\" Nbr=\"10\" Temps=\"Auto\"/>";
        /// <summary>
        /// Picks the source NbrQuestion counts from: the parsed Script when true, the Questions
        /// list when false.
        /// </summary>
        public bool IsScripted = false;

        /// <summary>
        /// Path_Base goes through GetXElement and LoadXElement, but PathInfo does not, so a caller
        /// must set PathInfo again after loading.
        /// </summary>
        public string Path_Base = "";
        public string PathInfo = "";
        /// <summary>
        /// Starts true on a new instance; LoadXElement sets it to false, and GetXElement does not
        /// write it.
        /// </summary>
        public bool NameChanged = true;

        /// <summary>
        /// Returns a count, or a code: -1 when ScriptParser reports an automatic number after
        /// parsing, -2 when anything in the parse throws, so callers must handle negative results.
        /// </summary>
        public int NbrQuestion()
        {
            if (IsScripted)
            {
                try
                {
                    // The parse result is read back from ScriptParser's static state, so this call
                    // overwrites any earlier parse. The script's images are looked up in this set's
                    // own folder.
                    ScriptParser.Path_CM = PathInfo;
                    // The method's return value is not read; only a thrown exception leads to -2.
                    ScriptParser.TryParseCMScript(Script, Correction);
                    if (ScriptParser.Nbr_Auto) return -1; else
                    return ScriptParser.Nbr_Question;
                }
                catch (Exception)
                {
                    return -2;
                }
            }
            else
                return Questions.Count;
        }

        /// <summary>
        /// Read by NbrQuestion only when IsScripted is false, and written by GetQuestionsXElement.
        /// </summary>
        public List<Question> Questions = new List<Question>();

        /// <summary>
        /// Each setting becomes a child element with a Value attribute, and two names differ from
        /// the fields: MessageFin goes to TexteFin and Décompte to Decompte. XAttribute writes
        /// bools as "true" or "false" and dates in XML form, which bool.Parse and DateTime.Parse
        /// read back.
        /// </summary>
        public XElement GetXElement()
        {
            XElement Balise = new XElement("DATA",
                new XElement("Nom", new XAttribute("Value", Nom)),
                new XElement("Sujet", new XAttribute("Value", Sujet)),
                new XElement("SousTitre", new XAttribute("Value", SousTitre)),
                new XElement("TexteFin", new XAttribute("Value", MessageFin)),
                new XElement("VisibilitéTemps", new XAttribute("Value", VisibilitéTemps)),
                new XElement("IndicateurTemps", new XAttribute("Value", IndicateurTemps)),
                new XElement("Decompte", new XAttribute("Value", Décompte)),
                new XElement("Correction", new XAttribute("Value", Correction)),
                new XElement("Script", new XAttribute("Value", Script)),
                new XElement("Scripted", new XAttribute("Value", IsScripted)),
                new XElement("Update", new XAttribute("Value",DateTime.Now)),
                new XElement("Auteur", new XAttribute("Value", Auteur)),
                new XElement("Path_Base", new XAttribute("Value",Path_Base)),
                new XElement("Version", new XAttribute("Value", Version)));
            return Balise;
        }

        /// <summary>
        /// Every element that GetXElement writes must be present, or the chained Element and
        /// Attribute calls throw NullReferenceException; a bad number, bool or date throws from its
        /// Parse call. Questions stay empty until LoadQuestionsXElement is called.
        /// </summary>
        public static CM LoadXElement(XElement data)
        {
            CM c = new CM()
            {
                Nom = data.Element("Nom").Attribute("Value").Value,
                Sujet = int.Parse(data.Element("Sujet").Attribute("Value").Value),
                SousTitre = data.Element("SousTitre").Attribute("Value").Value,
                MessageFin = data.Element("TexteFin").Attribute("Value").Value,
                Update = DateTime.Parse(data.Element("Update").Attribute("Value").Value),
                VisibilitéTemps = bool.Parse(data.Element("VisibilitéTemps").Attribute("Value").Value),
                Décompte = bool.Parse(data.Element("Decompte").Attribute("Value").Value),
                Correction = bool.Parse(data.Element("Correction").Attribute("Value").Value),
                IndicateurTemps = int.Parse(data.Element("IndicateurTemps").Attribute("Value").Value),
                Script = data.Element("Script").Attribute("Value").Value,
                IsScripted = bool.Parse(data.Element("Scripted").Attribute("Value").Value),
                Auteur = data.Element("Auteur").Attribute("Value").Value,
                Path_Base = data.Element("Path_Base").Attribute("Value").Value,
                Version = data.Element("Version").Attribute("Value").Value
            };
            // Marks the instance as loaded rather than newly created.
            c.NameChanged = false;
            return c;
        }

        /// <summary>
        /// Wraps each question's element, in list order, inside one Questions element.
        /// </summary>
        public XElement GetQuestionsXElement()
        {
            return new XElement("Questions",
                Questions.Select(x => x.GetXElement()));
        }

        /// <summary>
        /// Clears the list first, so loading replaces the questions instead of appending to them.
        /// Only direct children named Question are read; others are ignored.
        /// </summary>
        public void LoadQuestionsXElement(XElement data)
        {
            Questions.Clear();
            foreach (XElement questionElement in data.Elements("Question"))
            {
                Questions.Add(Question.LoadXElement(questionElement));
            }

        }

        /// <summary>
        /// Builds one line per setting with the labels padded to line up; it shows the Update
        /// field, not the time GetXElement would write.
        /// </summary>
        public override string ToString()
        {
            string retour ="Nom             : "+Nom.ToString()+ "\nSujet           : "+Sujet.ToString() + "\nSousTitre       : " + SousTitre.ToString() + "\nTexteFin        : " + MessageFin.ToString()
            + "\nVisibilitéTemps : " + VisibilitéTemps.ToString() + "\nIndicateurTemps : " + IndicateurTemps.ToString() + "\nDecompte        : " + Décompte.ToString()
            + "\nCorrection      : " + Correction.ToString() + "\nScripted        : " + IsScripted.ToString() + "\nScript          : " + Script.ToString()
            + "\nUpdate          : " + Update.ToString() + "\nAuteur          : " + Auteur.ToString() + "\nPath_Base       : "
            + Path_Base.ToString() + "\nVersion         : " + Version.ToString() + "\n";
            return retour;
        }
    }

    /// <summary>
    /// Holds one question's description, time value, ID, and two ordered lists of content items,
    /// one for the question and one for its correction.
    /// </summary>
    public class Question
    {
        public string Description = "";
        public int Temp = 20;
        public int ID = 0;
        public List<Base_Contenue> Content = new List<Base_Contenue>();
        public List<Base_Contenue> Corrections = new List<Base_Contenue>();

        /// <summary>
        /// Scalars go in as attributes; each list goes into its own wrapper element, Contents or
        /// Corrections, holding each item's own element.
        /// </summary>
        public XElement GetXElement()
        {
            XElement Balise = new XElement("Question",
                new XAttribute("Description", Description),
                new XAttribute("ID", ID),
                new XAttribute("Temp", Temp),
                new XElement("Contents",
                Content.Select(x => x.GetXElement())),
                new XElement("Corrections",
                Corrections.Select(x => x.GetXElement()))
                );
            return Balise;
        }

        /// <summary>
        /// The Contents and Corrections elements must both exist. Each of their child elements goes
        /// through Base_Contenue.LoadXElement whatever its name, and list order is kept.
        /// </summary>
        public static Question LoadXElement(XElement data)
        {
            Question All_Question = new Question();
            All_Question.Description = data.Attribute("Description").Value;
            All_Question.Temp = int.Parse(data.Attribute("Temp").Value);
            All_Question.ID = int.Parse(data.Attribute("ID").Value);

            List<XElement> Base_Content = data.Element("Contents").Elements().ToList();
            foreach (XElement b in Base_Content)
            {
                All_Question.Content.Add(Base_Contenue.LoadXElement(b));
            }

            List<XElement> Base_Corrections = data.Element("Corrections").Elements().ToList();
            foreach (XElement r in Base_Corrections)
            {
                All_Question.Corrections.Add(Base_Contenue.LoadXElement(r));
            }
            return All_Question;
        }
    }

    /// <summary>
    /// Base for the content kinds; Sujet and Texte_Question are shared by all of them and written
    /// by each subclass's GetXElement.
    /// </summary>
    public class Base_Contenue
    {
        public int Sujet = 0;
        public string Texte_Question = "Effectuer le calcul suivant :";

        /// <summary>
        /// Writes only a Type attribute. Its value "Base Contenue" matches none of the cases in
        /// LoadXElement, so such an element reloads as a default Base_Contenue.
        /// </summary>
        public virtual XElement GetXElement()
        {
            return new XElement("Content", new XAttribute("Type", "Base Contenue"));
        }

        /// <summary>
        /// Chooses the subclass by the Type attribute. An unknown type gives a fresh Base_Contenue
        /// with defaults, and a missing Type attribute throws NullReferenceException.
        /// </summary>
        public static Base_Contenue LoadXElement(XElement data)
        {
            if (data.Attribute("Type").Value == "Calcul")
            {
                return FormuleFixe.LoadXElement_Second(data);
            }
            else
            if (data.Attribute("Type").Value == "Image")
            {
                return ImageFixe.LoadXElement_Second(data);
            }
            else
            if (data.Attribute("Type").Value == "Texte")
            {
                return TexteFixe.LoadXElement_Second(data);
            }
            else
            if (data.Attribute("Type").Value == "Script")
            {
                return ScriptFixe.LoadXElement_Second(data);
            }
            else
            {
                return new Base_Contenue();
            }
        }

        /// <summary>
        /// Chooses the comparison from a's runtime type: each kind compares by its own key field,
        /// and a different kind for b, or a null b, gives false. For example, two FormuleFixe items
        /// with the same Latex_Content are equal even when their Sujet values differ.
        /// </summary>
        public static bool operator ==(Base_Contenue a, Base_Contenue b)
        {
            if (a is FormuleFixe)
            {
                if (b is FormuleFixe)
                    return FormuleFixe.Equals((FormuleFixe)a, (FormuleFixe)b);
                else
                    return false;
            }

            if (a is ImageFixe)
            {
                if (b is ImageFixe)
                    return ImageFixe.Equals((ImageFixe)a, (ImageFixe)b);
                else
                    return false;
            }

            if (a is TexteFixe)
            {
                if (b is TexteFixe)
                    return TexteFixe.Equals((TexteFixe)a, (TexteFixe)b);
                else
                    return false;
            }
            if (a is ScriptFixe)
            {
                if (b is ScriptFixe)
                    return ScriptFixe.Equals((ScriptFixe)a, (ScriptFixe)b);
                else
                    return false;
            }

            // When a is none of the known kinds, Sujet and Texte_Question are compared instead; a
            // null is equal only to another null.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            return Equals(a, b);
        }

        /// <summary>
        /// Gives the negation of ==, but checks a null a first: two nulls give false, and a null a
        /// with a non-null b gives true.
        /// </summary>
        public static bool operator !=(Base_Contenue a, Base_Contenue b)
        {
            if (ReferenceEquals(a, null))
            {
                if (ReferenceEquals(b, null))
                    return false;
                else
                    return true;
            }

            if (a is FormuleFixe)
            {
                if (b is FormuleFixe)
                    return !FormuleFixe.Equals((FormuleFixe)a, (FormuleFixe)b);
                else
                    return true;
            }

            if (a is ImageFixe)
            {
                if (b is ImageFixe)
                    return !ImageFixe.Equals((ImageFixe)a, (ImageFixe)b);
                else
                    return true;
            }

            if (a is TexteFixe)
            {
                if (b is TexteFixe)
                    return !TexteFixe.Equals((TexteFixe)a, (TexteFixe)b);
                else
                    return true;
            }

            if (a is ScriptFixe)
            {
                if (b is ScriptFixe)
                    return !ScriptFixe.Equals((ScriptFixe)a, (ScriptFixe)b);
                else
                    return true;
            }

            // A null b counts as different; otherwise the shared base fields decide.
            return ReferenceEquals(b, null) || !Equals(a, b);
        }

        /// <summary>
        /// Compares Sujet and the question text only; both arguments must be non-null. The subclass
        /// Equals overloads, reached through casts in the operators, use their own key fields
        /// instead.
        /// </summary>
        public static bool Equals(Base_Contenue a, Base_Contenue b)
        {
            if (a.Sujet == b.Sujet && a.Texte_Question == b.Texte_Question)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// A formula item keeps its LaTeX form, a plain-text form, and a display scale.
    /// </summary>
    public class FormuleFixe : Base_Contenue
    {
        public string Latex_Content = "\\frac{1}{4} + 3";
        public string Easy_Content = "1/4+3";
        public double Scale = 22;

        /// <summary>
        /// Writes every field as an attribute under Type "Calcul", which LoadXElement maps back to
        /// this class.
        /// </summary>
        public override XElement GetXElement()
        {
            XElement Balise = new XElement("Content",
                new XAttribute("Type", "Calcul"),
                new XAttribute("Sujet", Sujet),
                new XAttribute("Texte", Texte_Question),
                new XAttribute("Latex", Latex_Content),
                new XAttribute("Easy", Easy_Content),
                new XAttribute("Scale", Scale));

            return Balise;
        }

        /// <summary>
        /// Scale is read back in the XML number format it was written with, whatever the current
        /// culture.
        /// </summary>
        public static FormuleFixe LoadXElement_Second(XElement data)
        {
            FormuleFixe formuleFixe = new FormuleFixe();
            formuleFixe.Sujet = int.Parse(data.Attribute("Sujet").Value);
            formuleFixe.Texte_Question = data.Attribute("Texte").Value;
            formuleFixe.Latex_Content = data.Attribute("Latex").Value;
            formuleFixe.Easy_Content = data.Attribute("Easy").Value;
            formuleFixe.Scale = (double)data.Attribute("Scale");
            return formuleFixe;
        }

        /// <summary>
        /// Only Latex_Content decides equality; Easy_Content, Scale, Sujet and Texte_Question are
        /// ignored.
        /// </summary>
        public static bool Equals(FormuleFixe a, FormuleFixe b)
        {
            if (a.Latex_Content == b.Latex_Content)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// An image item identified by Name alone.
    /// </summary>
    public class ImageFixe : Base_Contenue
    {
        public string Name = "";

        /// <summary>
        /// Written under Type "Image"; Name is the only field beyond the shared ones.
        /// </summary>
        public override XElement GetXElement()
        {
            XElement Balise = new XElement("Content",
                new XAttribute("Type", "Image"),
                new XAttribute("Sujet", Sujet),
                 new XAttribute("Texte", Texte_Question),
                new XAttribute("Name", Name));

            return Balise;
        }

        public static ImageFixe LoadXElement_Second(XElement data)
        {
            ImageFixe imgFixe = new ImageFixe();
            imgFixe.Name = data.Attribute("Name").Value;
            imgFixe.Sujet = int.Parse(data.Attribute("Sujet").Value);
            imgFixe.Texte_Question = data.Attribute("Texte").Value;
            return imgFixe;
        }

        /// <summary>
        /// Equality looks at Name only; the shared fields are ignored.
        /// </summary>
        public static bool Equals(ImageFixe a, ImageFixe b)
        {
            if (a.Name == b.Name)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// A fixed-text item; its text is written under the attribute TexteFixe because Texte already
    /// holds Texte_Question.
    /// </summary>
    public class TexteFixe : Base_Contenue
    {
        public string Texte = "";

        public override XElement GetXElement()
        {
            XElement Balise = new XElement("Content",
                new XAttribute("Type", "Texte"),
                new XAttribute("Sujet", Sujet),
                 new XAttribute("Texte", Texte_Question),
                new XAttribute("TexteFixe", Texte));

            return Balise;
        }

        /// <summary>
        /// Reads the TexteFixe attribute into Texte and the Texte attribute into Texte_Question;
        /// mixing up the two would swap the texts.
        /// </summary>
        public static TexteFixe LoadXElement_Second(XElement data)
        {
            TexteFixe texteFixe = new TexteFixe();
            texteFixe.Texte = data.Attribute("TexteFixe").Value;
            texteFixe.Sujet = int.Parse(data.Attribute("Sujet").Value);
            texteFixe.Texte_Question = data.Attribute("Texte").Value;
            return texteFixe;
        }

        /// <summary>
        /// Compares Texte only; the shared fields are ignored.
        /// </summary>
        public static bool Equals(TexteFixe a, TexteFixe b)
        {
            if (a.Texte == b.Texte)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// An item that stores script text, written under Type "Script".
    /// </summary>
    public class ScriptFixe : Base_Contenue
    {
        public string Script = "";

        public override XElement GetXElement()
        {
            XElement Balise = new XElement("Content",
                new XAttribute("Type", "Script"),
                new XAttribute("Sujet", Sujet),
                 new XAttribute("Texte", Texte_Question),
                new XAttribute("Script", Script));

            return Balise;
        }

        public static ScriptFixe LoadXElement_Second(XElement data)
        {
            ScriptFixe scriptFixe = new ScriptFixe();
            scriptFixe.Script = data.Attribute("Script").Value;
            scriptFixe.Sujet = int.Parse(data.Attribute("Sujet").Value);
            scriptFixe.Texte_Question = data.Attribute("Texte").Value;
            return scriptFixe;
        }

        /// <summary>
        /// Equality depends on the Script text alone.
        /// </summary>
        public static bool Equals(ScriptFixe a, ScriptFixe b)
        {
            if (a.Script == b.Script)
                return true;
            else
                return false;
        }
    }
}
