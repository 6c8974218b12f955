/*
 * Groups a URL, provider id, user name and password as one plain object.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOWebApiParamters
    {
        public string Url { get; set; }
        public string IdProvider { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
