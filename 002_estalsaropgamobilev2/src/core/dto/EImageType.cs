/*
 * Image kinds of photo, sketch or signature, numbered 0–2 with Photo as default.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EImageType
    {
        Photo = 0, 
        Sketch,
        Sign
    }
}
