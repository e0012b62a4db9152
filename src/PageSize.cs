namespace App.Printing
{
    /// <summary>
    /// One entry of the page size list: the page in pixels, its resolution in dpi and its name.
    /// </summary>
    internal class PageSize
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Resolution { get; private set; }
        public string Name { get; private set; }
        // The two flags of the size list; kept as given.
        public bool FirstFlag { get; private set; }
        public bool SecondFlag { get; private set; }

        public PageSize(int width, int height, int dpi, string name, bool firstFlag, bool secondFlag)
        {
            Width = width;
            Height = height;
            Resolution = dpi;
            Name = name;
            FirstFlag = firstFlag;
            SecondFlag = secondFlag;
        }

        /// <summary>The text shown in the page size list: the name and the size in pixels.</summary>
        public string GetDisplayName()
        {
            return Name + " (" + Width + " × " + Height + ")";
        }
    }
}
