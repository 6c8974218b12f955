/*
 * Yes/no node whose answer picks the next child: false leads to the child with order 0 and true to
 * the one with order 1. Setting Value marks data as inserted, and empty resets the value to false
 * and clears the flag.
 */
using System;

namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeBoolean : NodeBase
    {
        private bool _value;
        /// <summary>
        /// Assigning false still counts as data, so AllowNextNode becomes true.
        /// </summary>
        public bool Value { get { return _value; }  set { _value = value; InsertedValue = true; } }

        internal override int NextOrder
        {
            get
            {
                if (!_value) return 0;
                return 1;
            }
        }

        public override NodeBase clone()
        {
            return null;
        }

        internal NodeBoolean(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.Boolean, title, text, is_final_node, is_optional_mode)
        {
        }

        public override void empty()
        {
            _value = false;
            InsertedValue = false;
        }
    }
}
