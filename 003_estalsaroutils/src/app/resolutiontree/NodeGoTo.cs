/*
 * GoTo node. FindInResolution is set to true at construction and has no other setter. The node
 * takes no value, so AllowNextNode depends only on its optional flag.
 */
namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeGoTo : NodeBase
    {
        public bool FindInResolution { get; private set; }
        internal NodeGoTo(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.GoTo, title, text, is_final_node, is_optional_mode)
        {
            FindInResolution = true;
        }

        public override NodeBase clone()
        {
            return null;
        }
    }
}
