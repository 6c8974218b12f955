/*
 * Plain subject identity made of an id and a name.
 */
namespace es.talsaro.utils.auth.rbac
{
    public class Subject : ISubject
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
