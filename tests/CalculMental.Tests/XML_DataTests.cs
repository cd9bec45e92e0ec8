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
    }
}
