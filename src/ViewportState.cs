using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace App.Printing
{
    internal class ViewportState : SerializableState
	{
		public Rect Bounds;

		public ViewportState() { }
        public ViewportState(string photoPath, Rect bounds): base(photoPath) { Bounds = bounds; }

        /// <summary>
        /// Returns the larger of the two products. For example, 2 and 3 against a 10 x 4 rectangle
        /// gives max(20, 12) = 20.
        /// </summary>
        public double ScaleToFit(double width, double height)
		{
			double scaledWidth = width * Bounds.Width, scaledHeight = height * Bounds.Height;
			return scaledWidth < scaledHeight ? scaledHeight : scaledWidth;
		}

		public double GetAspectRatio()
		{
			// A zero height gives infinity or NaN, because double division does not throw.
			return Bounds.Width / Bounds.Height; //rate of X dimension to Y dimension
        }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            // Written after the base keys; the key must not already be in the dictionary.
            dict.Add(PackedStrings.ReadPackedString(94), BusyIndicator.RectToDict(Bounds));
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
            // Bounds keeps its previous value when the key is absent.
            if (dict.ContainsKey(PackedStrings.ReadPackedString(94))) Bounds = BusyIndicator.RectFromDict(((JObject)dict[PackedStrings.ReadPackedString(94)]).ToObject<Dictionary<object, object>>());
        }
    }
}
