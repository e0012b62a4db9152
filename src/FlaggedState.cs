using System.Collections.Generic;
using System.Windows;

namespace App.Printing
{
    internal class FlaggedState : ViewportState
    {
        public bool IsCenter;

        public FlaggedState() { }
        public FlaggedState(string photoPath, Rect bounds, bool isCenter) : base(photoPath, bounds) { IsCenter = isCenter; }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            // Written after the photo path, crop and bounds keys of the base classes.
            dict.Add(PackedStrings.ReadPackedString(103), IsCenter);
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
            // The cast requires a stored boolean. A missing key leaves IsCenter unchanged.
            if (dict.ContainsKey(PackedStrings.ReadPackedString(103))) IsCenter = (bool)dict[PackedStrings.ReadPackedString(103)];
        }
    }
}
