using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PtxUtils
{
    /// <summary>
    /// Utility class for working with INI files.
    /// </summary>
    public class IniFile : IniLines
    {
        private readonly string filename;

        /// <summary>
        /// Initialize a new INI file object to allow access the specified filename.
        /// </summary>
        /// <param name="filename">Filename to access in future calls to other methods.</param>
        public IniFile(string filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// Loads the INI file from disk if it has changed.
        /// </summary>
        public void Load()
        {
            LoadIfChanged(filename);
        }

        public void Save()
        {
            Save(filename);
        }

        public string Filename { get { return filename; } }

        /// <summary>
        /// Creates a section in the INI file, keeping what the file already holds.
        /// </summary>
        /// <param name="sectionName">Name of the new section to create.</param>
        public void Create(string sectionName)
        {
            if (File.Exists(filename))
                Load();
            if (!GetSections().Contains(sectionName))
                WriteSection(sectionName, new KeyValuePair<string, string>[0]);
            Save();
        }
    }
}
