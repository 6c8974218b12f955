/*
 * Exception that AccessController throws for missing roles or unknown record owners.
 */
using System;

namespace es.talsaro.utils.auth.rbac
{
    public class RBACException : Exception
    {
        public RBACException(String message) : base(message)
        {

        }
    }
}
