using System.Collections.Generic;

namespace App.Printing
{
    /// <summary>
    /// Adds no keys of its own; its stored form is exactly the base photo path and optional crop.
    /// </summary>
    internal class StringState : SerializableState
    {
        public StringState() { }
        public StringState(string photoPath) : base(photoPath) { }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
        }
    }
}
