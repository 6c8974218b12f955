/*
 * Contract for a subject identified by an integer ID and a name.
 */
namespace es.talsaro.utils.auth.rbac
{
    public interface ISubject
    {
        int ID { get; set; }
        string Name { get; set; }
    }
}
