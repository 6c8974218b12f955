/*
 * Thrown by NodePosition properties that read the current step while the path is empty; both
 * constructors pass straight to BaseException.
 */
using es.talsaro.utils.bases;

namespace es.talsaro.utils.app.resolutiontree
{
    public class EmptyArrayException: BaseException
    {
        public EmptyArrayException(int code, string message) : base(code, message)
        {
        }

        public EmptyArrayException(string message) : base(message)
        {
        }
    }
}
