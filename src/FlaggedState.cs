using System.Collections.Generic;
using System.Windows;

namespace App.Printing
{
    internal class FlaggedState : ViewportState
    {
        public bool IsFlagged;

        // CollageLayout's name for IsFlagged.
        public bool IsCenter { get { return IsFlagged; } set { IsFlagged = value; } }

        public FlaggedState() { }
        public FlaggedState(string title, Rect bounds, bool flagged) : base(title, bounds) { IsFlagged = flagged; }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            // Written after the title, highlight and bounds keys of the base classes.
            dict.Add(PackedStrings.ReadPackedString(103), IsFlagged);
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
            // The cast requires a stored boolean. A missing key leaves IsFlagged unchanged.
            if (dict.ContainsKey(PackedStrings.ReadPackedString(103))) IsFlagged = (bool)dict[PackedStrings.ReadPackedString(103)];
        }
    }
}
