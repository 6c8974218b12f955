namespace es.talsaro.utils.crypt
{
    /// <summary>
    /// Settings for Token.generate. Characters holds the ten digits, a separator at index 10 (only
    /// drawn when both letters and numbers are on) and the lower-case letters from index 11.
    /// </summary>
    public class ConfigToken
    {
        public static string Characters { get; } = "0123456789-abcdefghijklmnopqrstuvwxyz";

        public int Length { get; set; }
        public bool Letters { get; set; } = true;
        public bool Numbers { get; set; } = true;
        public bool UpperCase { get; set; }
    }
}
