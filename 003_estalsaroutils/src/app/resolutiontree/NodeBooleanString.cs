/*
 * Yes/no node of type BooleanStr. Unlike NodeBoolean its answer does not branch, since NextOrder
 * is always 0. Setting Value marks data as inserted, and empty resets it to false and clears the
 * flag.
 */
namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeBooleanString : NodeBase
    {
        private bool _value;
        public bool Value { get { return _value; } set { _value = value; InsertedValue = true; } }

        internal override int NextOrder
        {
            get
            {
                return 0;
            }
        }

        public override NodeBase clone()
        {
            return null;
        }

        internal NodeBooleanString(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.BooleanStr, title, text, is_final_node, is_optional_mode)
        {
        }
        public override void empty()
        {
            _value = false;
            InsertedValue = false;
        }
    }
}
