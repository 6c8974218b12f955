/*
 * Carries a single public string value between callers.
 */
namespace es.talsaro.utils.images
{
    public class ResizerValues
    {
        public string Base64value;
    }
}
