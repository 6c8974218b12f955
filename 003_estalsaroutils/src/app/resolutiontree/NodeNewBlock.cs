/*
 * NextBlock node, marked as having data at construction so the walk can always move past it;
 * unlike the other nodes, its constructor is public.
 */
namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeNewBlock: NodeBase
    {
        public NodeNewBlock(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode) : base(id, id_father, id_root, ENodeType.NextBlock, title, text, is_final_node, is_optional_mode)
        {
            InsertedValue = true;
        }

        public override NodeBase clone()
        {
            return null;
        }
    }
}
