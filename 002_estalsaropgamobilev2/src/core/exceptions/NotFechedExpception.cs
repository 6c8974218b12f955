/*
 * Wraps a DTOError in an exception. The DTO's message becomes the exception message and the DTO
 * stays readable through Error.
 */
using System;
using es.talsaro.pgamobile.v2.core.dto;

namespace es.talsaro.pgamobile.v2.core.exceptions
{
    public class NotFechedExpception : Exception
    {
        DTOError _error;
        public DTOError Error => _error;

        /// <summary>
        /// error must be non-null, since its Message is read before the body runs.
        /// </summary>
        public NotFechedExpception(DTOError error) : base(error.Message)
        {
            initilize(error);
        }


        void initilize(DTOError e)
        {
            _error = e;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
