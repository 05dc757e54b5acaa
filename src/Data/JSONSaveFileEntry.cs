using Newtonsoft.Json.Linq;

namespace SelbeRio.Data{
    /// <summary>
    /// One named entry of a save file; reading a missing entry as AsBool or AsInt throws. A string converts to a
    /// detached entry, so it can be assigned to a save file's entry.
    /// </summary>
    public class JSONSaveFileEntry {
        private readonly JObject Owner;
        private readonly string Name;

        public JSONSaveFileEntry(JObject owner, string name) {
            Owner = owner;
            Name = name;
        }

        public string Value {
            get { return (string)Owner[Name]; }
            set { Owner[Name] = value; }
        }

        public bool AsBool {
            get { return (bool)Owner[Name]; }
            set { Owner[Name] = value; }
        }

        public int AsInt {
            get { return (int)Owner[Name]; }
            set { Owner[Name] = value; }
        }

        public static implicit operator JSONSaveFileEntry(string value) {
            return new JSONSaveFileEntry(new JObject(), "") { Value = value };
        }
    }
}
