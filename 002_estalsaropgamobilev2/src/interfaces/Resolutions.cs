namespace es.talsaro.pgamobile.v2.interfaces
{
    public class Resolutions
    {
        /// <summary>
        /// Height of resolution
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// Width of resolution
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Return a string of the resolution
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Formats width first, then height, for example a 1920 wide and 1080 high resolution
            // gives "1920 x 1080".
            return Width.ToString() + " x " + Height.ToString();
        }
    }
}
