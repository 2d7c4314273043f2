// Stand-in: the device's storage. Every stand-in keeps its files below the folder in the environment
// variable JALLATIA_HOME (default: ~/.jallatia), as a phone keeps them in its own storage.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class Gerätespeicher
    {
        public static string Wurzel
        {
            get
            {
                string pfad = Environment.GetEnvironmentVariable("JALLATIA_HOME");
                if (string.IsNullOrWhiteSpace(pfad))
                    pfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".jallatia");
                Directory.CreateDirectory(pfad);
                return pfad;
            }
        }

        /// <summary>A folder below the storage (created when missing), e.g. "Kamera", "files", "cache".</summary>
        public static string Ordner(string name)
        {
            string pfad = Path.Combine(Wurzel, name);
            Directory.CreateDirectory(pfad);
            return pfad;
        }
    }
}
