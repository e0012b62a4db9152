using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace App.Printing
{
    /// <summary>
    /// A photo placed in the image cloud. Position is the photo's centre as a fraction of the page,
    /// Rotation is in radians and Scale is the photo's width as a fraction of the page width. The
    /// photo path is the base PhotoPath.
    /// </summary>
    internal class CloudItem : SerializableState
    {
        public Point Position;
        public double Rotation;
        public double Scale;

        public CloudItem() { }
        public CloudItem(string photoPath, double x, double y, double rotation, double scale) : base(photoPath)
        {
            Position = new Point(x, y);
            Rotation = rotation;
            Scale = scale;
        }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            // Written after the base photo path and crop keys; none may already be in the dictionary.
            dict.Add("PositionX", Position.X);
            dict.Add("PositionY", Position.Y);
            dict.Add("Rotation", Rotation);
            dict.Add("Scale", Scale);
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
            // JSON numbers come back as long or double, so they are converted rather than unboxed.
            // A missing key leaves the value unchanged.
            double x = Position.X, y = Position.Y;
            if (dict.ContainsKey("PositionX")) x = Convert.ToDouble(dict["PositionX"], CultureInfo.InvariantCulture);
            if (dict.ContainsKey("PositionY")) y = Convert.ToDouble(dict["PositionY"], CultureInfo.InvariantCulture);
            Position = new Point(x, y);
            if (dict.ContainsKey("Rotation")) Rotation = Convert.ToDouble(dict["Rotation"], CultureInfo.InvariantCulture);
            if (dict.ContainsKey("Scale")) Scale = Convert.ToDouble(dict["Scale"], CultureInfo.InvariantCulture);
        }
    }
}
