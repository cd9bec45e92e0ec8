/*
 * Declares the enumerations that tag folder kinds, variable kinds, question kinds and script node
 * kinds.
 */
namespace CalculMental.Classe
{
    /// <summary>
    /// XML_Data writes FolderType into TypeInfo.xml as its integer value, so reordering or
    /// inserting members changes what saved files mean.
    /// </summary>
    public enum FolderType
    {
        Folder,
        Classe,
        Chapitre,
        CM,
        CMCorrection,
        CMError,
        CMCorrectionError,
    }

    public enum VariableType
    {
        Tableau,
        TableauIndex,
        Entier,
        Calcul,
        Texte,
    }

    public enum QuestionType
    {
        None,
        Formule,
        Image,
        Texte,
        Script
    }

    public enum NodeType
    {
        Question,
        Formule,
        Image,
        Texte,
        Variable,
        Script,
        If,
        Else,
        EndIf,
        While,
        EndWhile
    }
}
