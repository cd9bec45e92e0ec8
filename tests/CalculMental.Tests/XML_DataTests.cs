/*
 * Runs XML_Data's creation and loading code on disk inside a temporary current folder, so every
 * path is relative to Fichier Data there. The tests read back what CreateNewCM and CreateNewTVI
 * wrote. They also check that LoadCMData keeps only the CMs it can read.
 */
using System.IO;
using System.Xml.Linq;
using CalculMental.Classe;
using Xunit;

namespace CalculMental.Tests
{
    public class XML_DataTests
    {
        [Fact]
        public void CreateNewCMEcritLeDossierEtSesFichiers()
        {
            using (new DossierTemporaire())
            {
                XML_Data.CreateNewCM("Tables");

                string dossier = Path.Combine("Fichier Data", "Tables");
                Assert.True(Directory.Exists(Path.Combine(dossier, "Image")));
                CM cm = CM.LoadXElement(XDocument.Load(Path.Combine(dossier, "Config.xml")).Root);
                Assert.Equal("Tables", cm.Nom);
                Assert.Equal("Fichier Data/", cm.Path_Base);
                Assert.Equal("Questions", XDocument.Load(Path.Combine(dossier, "Data.xml")).Root.Name.LocalName);
            }
        }

        [Fact]
        public void CreateNewTVICreeUnDossierOuUnCM()
        {
            using (new DossierTemporaire())
            {
                // A Classe folder gets only a TypeInfo.xml whose Type attribute is the enum's
                // integer value. A CM created under it gets Config.xml and Data.xml but no
                // TypeInfo.xml.
                XML_Data.CreateNewTVI("CM2", "Fichier Data", FolderType.Classe);
                XML_Data.CreateNewTVI("Additions", Path.Combine("Fichier Data", "CM2"), FolderType.CM, FolderType.Classe);

                XElement info = XDocument.Load(Path.Combine("Fichier Data", "CM2", "TypeInfo.xml")).Root;
                Assert.Equal(((int)FolderType.Classe).ToString(), info.Attribute("Type").Value);
                Assert.False(File.Exists(Path.Combine("Fichier Data", "CM2", "Config.xml")));
                string cm = Path.Combine("Fichier Data", "CM2", "Additions");
                Assert.True(File.Exists(Path.Combine(cm, "Config.xml")) && File.Exists(Path.Combine(cm, "Data.xml")));
                Assert.False(File.Exists(Path.Combine(cm, "TypeInfo.xml")));
            }
        }

        [Fact]
        public void LoadCMDataRelitLesCMEtEcarteUnCMCasse()
        {
            using (new DossierTemporaire())
            {
                XML_Data.CreateNewCM("Additions");
                XML_Data.CreateNewCM("Casse");
                // Overwriting Casse's Data.xml with a bare DATA root is enough for LoadCMData to
                // leave that CM out. Only Additions remains, and LoadCM(0) selects it.
                File.WriteAllText(Path.Combine("Fichier Data", "Casse", "Data.xml"), "<DATA/>");

                XML_Data.LoadCMData();
                XML_Data.LoadCM(0);

                CM cm = Assert.Single(XML_Data.CMData);
                Assert.Equal("Additions", cm.Nom);
                Assert.Same(cm, XML_Data.CM_Selected);
                Assert.Equal("Additions", XML_Data.CM_Selected_Name);
            }
        }
    }
}
