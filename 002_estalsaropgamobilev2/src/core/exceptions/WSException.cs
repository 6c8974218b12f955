/*
 * Base exception for web-service failures. It keeps the DTOError, and ToString prints only its
 * message, without type or stack trace.
 */
using System;
using es.talsaro.pgamobile.v2.core.dto;

namespace es.talsaro.pgamobile.v2.core.exceptions
{
    public class WSException : Exception
    {
        DTOError _error;
        public DTOError Error => _error;

        public WSException (DTOError error) : base (error.Message)
        {
            initilize(error);
        }


        void initilize (DTOError e)
        {
            _error = e;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
