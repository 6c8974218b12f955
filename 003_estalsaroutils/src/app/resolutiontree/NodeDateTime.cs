/*
 * Time node holding a DateTime that starts at the current local time. Setting Value marks data as
 * inserted, empty resets it to now and clears the flag, and NextOrder is always 0.
 */
using System;

namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeDateTime : NodeBase
    {
        private DateTime _value;
        public DateTime Value {
            get { return _value; }
            set { _value = value; InsertedValue = true; }
        }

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

        internal NodeDateTime(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.Time, title, text, is_final_node, is_optional_mode)
        {
            // Starting at now gives a usable value before any input, but InsertedValue stays
            // false, so the walk still waits unless the node is optional.
            _value = DateTime.Now;
        }

        public override void empty()
        {
            _value = DateTime.Now;
            InsertedValue = false;
        }
    }
}
