/*
 * End node that counts as having data from construction, so AllowNextNode is true without input;
 * NextOrder keeps the base value 0.
 */
namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeEnd : NodeBase
    {
        public override NodeBase clone()
        {
            return null;
        }

        internal NodeEnd(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.End, title, text, is_final_node, is_optional_mode)
        {
            InsertedValue = true;
        }
    }
}
