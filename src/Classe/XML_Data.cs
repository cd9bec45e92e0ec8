/*
 * Keeps the program's loaded data in static state and moves it to and from XML files under a
 * relative "Fichier Data" folder. LoadCMData fills CMData from each subfolder's Config.xml and
 * Data.xml, LoadCM picks one entry by index into CM_Selected, and the two SaveCM overloads write
 * an entry back, renaming its folder first when its name changed. CreateNewTVI and CreateNewCM
 * create new items: plain folder kinds get a TypeInfo.xml, while other kinds get an Image
 * subfolder plus a Data.xml and Config.xml built from a new CM. Data, Config and Temp are shared
 * documents that each create, save or load replaces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace CalculMental.Classe
{
    public static class XML_Data
    {
        public static bool FirstLaunch = true;
        public static bool AppOpen = false;
        public static string APPPath;

        /// <summary>
        /// Data and Config hold the documents last built by a create or save, so they reflect the
        /// last entry written, not necessarily the selected one.
        /// </summary>
        public static XDocument Data = new XDocument();
        public static XDocument Config = new XDocument();

        /// <summary>
        /// Temp is reused as the load target for every file LoadCMData reads, so it only holds the
        /// last file loaded.
        /// </summary>
        public static XDocument Temp = new XDocument();

        /// <summary>
        /// Entries are added only by LoadCMData, after both files of a folder load without error;
        /// LoadCM and GetAllDirectoryName rely on positions in this list.
        /// </summary>
        private static List<CM> cMData = new List<CM>();
        internal static List<CM> CMData { get => cMData; set => cMData = value; }

        private static List<ErrorCM> cMDataError = new List<ErrorCM>();
        internal static List<ErrorCM> CMDataError { get => cMDataError; set => cMDataError = value; }

        private static CM cM_Selected = new CM();
        internal static CM CM_Selected { get => cM_Selected; set => cM_Selected = value; }

        /// <summary>
        /// Set by LoadCM and by a successful SaveCM; stays empty until one of them runs.
        /// </summary>
        public static string CM_Selected_Name = "";

        /// <summary>
        /// Builds a new entry named Name under path_base and writes its two XML files. Example:
        /// Name "Test" with the default base gives Fichier Data/Test/Image, Fichier
        /// Data/Test/Data.xml and Fichier Data/Test/Config.xml, relative to the working directory.
        /// </summary>
        public static void CreateNewCM(string Name, string path_base = "Fichier Data/")
        {
            string correctPath = System.IO.Path.Combine(path_base, Name);

            var cm = new CM
            {
                Nom = Name,
                Path_Base = path_base,
            };

            Data = new XDocument();
            Data.Add(cm.GetQuestionsXElement());

            Config = new XDocument();
            Config.Add(cm.GetXElement());

            // Creating the Image subfolder also creates every missing parent level, which must
            // exist before the saves below because XDocument.Save does not create directories.
            Directory.CreateDirectory(
                Path.Combine(correctPath, "Image")
            );
            Data.Save(
                Path.Combine(correctPath, "Data.xml")
            );
            Config.Save(
                Path.Combine(correctPath, "Config.xml")
            );
        }

        /// <summary>
        /// Folder, Classe and Chapitre get a plain directory with a TypeInfo.xml storing the type
        /// and parent type as integers plus the open flag. Every other FolderType goes through
        /// CreateNewCM with _path as its base folder, and _parent and _open are then not stored.
        /// </summary>
        public static void CreateNewTVI(string Name, string _path, FolderType _type, FolderType _parent = FolderType.Folder, bool _open = false)
        {
            if (_type == FolderType.Chapitre || _type == FolderType.Classe || _type == FolderType.Folder)
            {
                string correctPath = Path.Combine(_path, Name);
                System.IO.Directory.CreateDirectory(correctPath);
                var doc = new XDocument();
                doc.Add(
                    new XElement("Information", new XAttribute("Type", (int)_type), new XAttribute("Parent", (int)_parent), new XAttribute("Open", _open))
                    );
                doc.Save(
                    Path.Combine(correctPath, "TypeInfo.xml")
                    );
            }
            else
            {
                CreateNewCM(Name, _path);
            }
        }

        /// <summary>
        /// Takes the entry and the name at the same index, so id must be within CMData; the name is
        /// the entry's Nom, not the folder name on disk.
        /// </summary>
        public static void LoadCM(int id)
        {
            CM_Selected = CMData[id];
            CM_Selected_Name = GetAllDirectoryName()[id];
        }

        /// <summary>
        /// Saves CM_Selected into Fichier Data/Name. If the selected entry's Nom differs from Name,
        /// the folder is moved first; for example Name "A" with Nom "B" moves Fichier Data/A to
        /// Fichier Data/B and saves there. Returns false, after a console line and a message box,
        /// when the folder is missing, the move fails or either file fails to write.
        /// </summary>
        public static bool SaveCM(string Name)
        {
            string path = Path.Combine("Fichier Data/", Name);
            if (Directory.Exists(path))
            {
                if (CM_Selected.Nom != Name)
                {
                    try
                    {
                        string nouveauChemin = Path.Combine("Fichier Data/", CM_Selected.Nom);
                        Directory.Move(path, nouveauChemin);
                        path = nouveauChemin;
                    }
                    catch
                    {
                        Console.WriteLine("Impossible de renommer le dossier lié {0}; {1}", Name, CM_Selected.Nom);
                        MessageBox.Show("Impossible de renommer le dossier lier au CM", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                }
                // Data.xml is written before Config.xml; if it fails, Config.xml is left untouched
                // and the method returns at once.
                try
                {
                    Data = new XDocument();
                    Data.Add(CM_Selected.GetQuestionsXElement());
                    Data.Save(
                        Path.Combine(path, "Data.xml")
                    );
                }
                catch
                {
                    Console.WriteLine("Impossible d'enregistrer la fichier DATA.xml du CM : {0}; {1}", Name, path);
                    MessageBox.Show("Impossible d'enregistrer le fichier DATA.xml", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                try
                {
                    Config = new XDocument();
                    Config.Add(CM_Selected.GetXElement());
                    Config.Save(
                        Path.Combine(path, "Config.xml")
                    );
                }
                catch
                {
                    Console.WriteLine("Impossible d'enregistrer la fichier Config.xml du CM : {0}; {1}", Name, path);
                    MessageBox.Show("Impossible d'enregistrer le fichier Config.xml", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // The selected name is updated only after both files are written, to the folder's
                // name after a move.
                CM_Selected_Name = CM_Selected.Nom;
                return true;
            }
            Console.WriteLine("Le fichier demandé n'existe pas : {0}; {1}", Name, path);
            MessageBox.Show("Le CM n'existe pas", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// Same steps as the name-based overload, but driven by the entry's own PathInfo and
        /// NameChanged flag, with the target folder built from Path_Base and Nom.
        /// </summary>
        public static bool SaveCM(CM cm)
        {
            if (Directory.Exists(cm.PathInfo))
            {
                if (cm.NameChanged)
                {
                    try
                    {
                        string nouveauChemin = Path.Combine(cm.Path_Base, cm.Nom);
                        Directory.Move(cm.PathInfo, nouveauChemin);
                        // PathInfo must follow the move so that both writes below target the
                        // renamed folder.
                        cm.PathInfo = nouveauChemin;
                    }
                    catch
                    {
                        Console.WriteLine("Impossible de renommer le dossier lié {0}; {1}", cm.PathInfo, cm.Nom);
                        MessageBox.Show("Impossible de renommer le dossier lier au CM", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                    // Cleared only after a successful move; a failed move returns with the flag
                    // still set, so the next save tries the rename again.
                    cm.NameChanged = false;
                }
                try
                {
                    Data = new XDocument();
                    Data.Add(cm.GetQuestionsXElement());
                    Data.Save(
                        Path.Combine(cm.PathInfo, "Data.xml")
                    );
                }
                catch
                {
                    Console.WriteLine("Impossible d'enregistrer la fichier DATA.xml du CM : {0}; {1}", cm.Nom, cm.PathInfo);
                    MessageBox.Show("Impossible d'enregistrer le fichier DATA.xml", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                try
                {
                    Config = new XDocument();
                    Config.Add(cm.GetXElement());
                    Config.Save(
                        Path.Combine(cm.PathInfo, "Config.xml")
                    );
                }
                catch
                {
                    Console.WriteLine("Impossible d'enregistrer la fichier Config.xml du CM : {0}; {1}", cm.Nom, cm.PathInfo);
                    MessageBox.Show("Impossible d'enregistrer le fichier Config.xml", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // Reached only when both files were written.
                CM_Selected_Name = cm.Nom;
                return true;
            }
            Console.WriteLine("Le fichier demandé n'existe pas : {0}; {1}", cm.Nom, cm.PathInfo);
            MessageBox.Show("Le CM n'existe pas", "Erreur", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        /// <summary>
        /// Rebuilds CMData from every subfolder of Fichier Data, creating that folder first so the
        /// enumeration works when it does not exist yet. Each subfolder needs a Config.xml with a
        /// DATA root and a Data.xml with a Questions element; any load or parse failure is only
        /// logged to the console and that folder is left out, with no message box.
        /// </summary>
        public static void LoadCMData()
        {
            Directory.CreateDirectory("Fichier Data");
            string[] pathCM = Directory.GetDirectories("Fichier Data/");
            // CM_Selected is not reset here, so it keeps referring to an object from the previous
            // list until LoadCM runs again.
            CMData.Clear();
            foreach (string cm in pathCM)
            {
                bool error = false;
                var newCM = new CM();
                try
                {
                    Temp = XDocument.Load(
                           Path.Combine(cm, "Config.xml")
                       );
                    try
                    {
                        var config = Temp.Element("DATA");
                        newCM = CM.LoadXElement(config);
                    }
                    catch
                    {
                        Console.WriteLine("Impossible d'obtenir les propriétés du fichier Config.xml  {0}", cm);
                        error = true;
                    }
                }
                catch
                {
                    Console.WriteLine("Impossible de charger le fichier Config.xml  {0}", cm);
                    error = true;
                }

                // Data.xml is read even when Config.xml failed, so both problems of a folder are
                // logged in one pass; the error flag still keeps the folder out.
                try
                {
                    Temp = XDocument.Load(
                           Path.Combine(cm, "Data.xml")
                       );
                    try
                    {
                        // A missing Questions element throws here and is caught as a parse
                        // failure.
                        var questions = Temp.Element("Questions");
                        newCM.LoadQuestionsXElement(questions);
                    }
                    catch
                    {
                        Console.WriteLine("Impossible de récuperer les questions du fichier Data.xml  {0}", cm);
                        error = true;
                    }
                }
                catch
                {
                    Console.WriteLine("Impossible de charger le fichier Data.xml  {0}", cm);
                    error = true;
                }

                if (!error)
                    CMData.Add(newCM);

            }
        }

        /// <summary>
        /// Returns each loaded entry's Nom in CMData order, so its indices line up with LoadCM's
        /// id.
        /// </summary>
        public static List<string> GetAllDirectoryName()
        {
            return CMData.Select(c => c.Nom).ToList();
        }
    }
}
