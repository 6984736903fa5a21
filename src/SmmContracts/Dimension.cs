namespace Ellemex.Framework.SmmContracts
{
    /// <summary>
    /// Width and height of an image or video.
    /// </summary>
    public struct Dimension
    {
        /// <summary>
        /// No range check: zero or negative sizes are kept as given.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
