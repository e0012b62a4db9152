using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace App.Printing
{
    /// <summary>
    /// Base of the layout item states. Subclasses call the base WriteState and ReadState first,
    /// then add their own keys.
    /// </summary>
    internal class SerializableState
    {
        public string PhotoPath;
        public Highlight Crop;

        public SerializableState() { }
        public SerializableState(string photoPath) { PhotoPath = photoPath; Crop = null; }

        public Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();
            WriteState(dict);
            return dict;
        }

        public virtual Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            // Add throws if the photo path key is already present, so the dictionary passed in must not
            // already hold it.
            dict.Add(PackedStrings.ReadPackedString(72), PhotoPath);
            if (Crop != null) dict.Add(PackedStrings.ReadPackedString(85), BusyIndicator.HighlightToDict(Crop));
            else dict.Remove(PackedStrings.ReadPackedString(85));
            return dict;
        }

        public virtual void ReadState(Dictionary<object, object> dict)
        {
            if (dict.ContainsKey(PackedStrings.ReadPackedString(72))) PhotoPath = (string)dict[PackedStrings.ReadPackedString(72)];
            // After JSON parsing the nested value arrives as a JObject, so it is converted before
            // decoding. A missing key clears Crop.
            if (dict.ContainsKey(PackedStrings.ReadPackedString(85))) Crop = BusyIndicator.HighlightFromDict(((JObject)dict[PackedStrings.ReadPackedString(85)]).ToObject<Dictionary<object, object>>());
            else Crop = null;
        }
    }
}
