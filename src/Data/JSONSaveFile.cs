/*
 * Loads a JSON object from a file under the persistent data folder, lets callers read and replace
 * its named entries in memory, and writes the whole object back only on flush. Entries work
 * directly on curSaveFile, so changes made through them are lost unless flush follows.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SelbeRio.Data{
    /// <summary>
    /// A JSON file, fileName.json in Application.persistentDataPath/folderName; a missing or unreadable file loads as an
    /// empty one and sets newSaveFile.
    /// </summary>
    public class JSONSaveFile {
        public JObject curSaveFile {get; private set;}
        public bool newSaveFile {get; private set;}
        private readonly string FilePath;
        private readonly bool ReadOnly;

        public JSONSaveFile(string folderName, string fileName, bool createIfMissing, bool readOnly) {
            FilePath = Path.Combine(Application.persistentDataPath, folderName, fileName + ".json");
            ReadOnly = readOnly;
            // Any exception lands in the catch: a missing file, text that is not JSON, or JSON
            // whose root is not an object.
            try {
                curSaveFile = JObject.Parse(File.ReadAllText(FilePath));
            } catch {
                newSaveFile = true;
                curSaveFile = new JObject();
            }
            // If a missing file is opened with both createIfMissing and readOnly, flush throws an
            // IOException from the constructor.
            if(newSaveFile && createIfMissing)
                flush();
        }

        public JSONSaveFileEntry this[string name] {
            get { return new JSONSaveFileEntry(curSaveFile, name); }
            // Only the string in value.Value is stored, so the entry given here is copied into
            // this file and not linked to it.
            set { curSaveFile[name] = value.Value; }
        }

        public void flush() {
            if(ReadOnly)
                throw new IOException("Save file is read only: " + FilePath);
            // The folder is created on the first save; if it already exists this does nothing.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, curSaveFile.ToString());
        }
    }
}
