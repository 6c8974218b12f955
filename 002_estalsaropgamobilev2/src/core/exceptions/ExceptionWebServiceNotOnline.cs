/*
 * The not-online case of a web-service error, carrying its DTOError through WSException.
 */
using es.talsaro.pgamobile.v2.core.dto;

namespace es.talsaro.pgamobile.v2.core.exceptions
{
    public class ExceptionWebServiceNotOnline : WSException
    {
        public ExceptionWebServiceNotOnline(DTOError error ) : base(error)
        {
        }
    }
}
