using System;
using System.IO;
using Xunit;

// Le programme travaille dans le dossier courant ("Fichier Data/") et ScriptParser garde son
// état dans des champs statiques : les tests ne tournent pas en parallèle.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalculMental.Tests
{
    /// <summary>
    /// Un dossier temporaire, qui est le dossier courant jusqu'à Dispose.
    /// </summary>
    public sealed class DossierTemporaire : IDisposable
    {
        private readonly string ancien = Directory.GetCurrentDirectory();
        public readonly string Chemin = Path.Combine(Path.GetTempPath(), "CalculMental-" + Guid.NewGuid().ToString("N"));

        public DossierTemporaire()
        {
            Directory.CreateDirectory(Chemin);
            Directory.SetCurrentDirectory(Chemin);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(ancien);
            Directory.Delete(Chemin, true);
        }
    }
}
