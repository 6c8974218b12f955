/*
 * Node that collects a list of values of type T instead of a single value. InsertedValue tracks
 * whether the list has elements: adding sets it, removing recomputes it from the count, and empty
 * clears both.
 */
using System;
using System.Collections.Generic;

namespace es.talsaro.utils.app.resolutiontree
{
    public class NodeArray<T> : NodeBase
    {
        private List<T> _value;
        /// <summary>
        /// ToArray returns a copy, so callers cannot change the stored list through it.
        /// </summary>
        public T[] Value { get { return _value.ToArray(); } }

        internal NodeArray(int id, int id_father, int id_root, string title, string text, bool is_final_node, bool is_optional_mode)
            : base(id, id_father, id_root, ENodeType.Array, title, text, is_final_node, is_optional_mode)
        {
            _value = new List<T>();
        }

        /// <summary>
        /// Always 0, so the walk continues with the child whose order is 0.
        /// </summary>
        internal override int NextOrder => 0;

        public void insertElement(T element)
        {
            // Null elements are ignored and never set InsertedValue.
            if (element != null)
            {
                _value.Add(element);
                InsertedValue = true;
            }
        }

        public void removeElement(T element)
        {
            if (element != null)
            {
                _value.Remove(element);
                InsertedValue = _value.Count > 0;
            }
        }

        public void emptyElements()
        {
            // Disposes each IDisposable element before clearing; unlike empty, this leaves
            // InsertedValue as it was.
            foreach (var elem in _value)
            {
                if (elem is IDisposable)
                {
                    ((IDisposable)elem).Dispose();
                }
            }
            _value.Clear();
        }

        public override void empty()
        {
            _value.Clear();
            InsertedValue = false;
        }
    }
}
