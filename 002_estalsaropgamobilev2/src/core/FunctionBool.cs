/*
 * Delegate type for an async predicate that takes any object and yields a bool.
 */
namespace es.talsaro.pgamobile.v2.core
{
    using System.Threading.Tasks;

    public delegate Task<bool> FunctionBool(object o);
}
