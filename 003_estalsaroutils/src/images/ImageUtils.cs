using System;

namespace es.talsaro.utils.images
{
    /// <summary>
    /// Works out the single scale factor for resizing without distorting the image.
    /// </summary>
    public class ImageUtils
    {
        /// <summary> 
        /// Calculate the ratio to achieve a proportional resizing. 
        /// </summary> 
        /// <param name="orig_with">Original width.</param> 
        /// <param name="orig_height">Original height.</param> 
        /// <param name="new_with">New width.</param> 
        /// <param name="new_height">New height.</param> 
        /// <returns>The ratio.</returns> 
        public static double getRatio(int orig_with, int orig_height, int new_with, int new_height)
        {
            // Aspect ratio of base image. 
            double ratio_x = (double)new_with / orig_with;
            double ratio_y = (double)new_height / orig_height;

            // Takes the smaller factor so that both sides fit, e.g. 800x600 into 400x400 gives
            // min(0.5, 0.667) = 0.5, that is 400x300. A zero original size divides by zero.
            return Math.Min(ratio_x, ratio_y);
        }
    }
}
