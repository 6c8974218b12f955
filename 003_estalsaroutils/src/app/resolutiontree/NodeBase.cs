/*
 * Abstract base for resolution-tree nodes, holding the node's place in the tree (ID, father,
 * root), its type and texts, and the flags NodePosition reads to walk forward. Subclasses set
 * InsertedValue when they receive data and override NextOrder to choose which child order comes
 * next. Optionality is derived rather than stored as given: some types can never be optional, and
 * AllowNextNode lets the walk go on when data exists or the node is optional.
 */
using System;

namespace es.talsaro.utils.app.resolutiontree
{
    public abstract class NodeBase
    {
        public static readonly string NodeEmptyValue = "***VACIO***";

        internal int ID { get; private set; }
        internal int IDFather { get; private set; }
        internal int IDRoot { get; private set; }
        internal int Order { get; private set; }
        public ENodeType Type { get; private set; }
        public bool InsertedValue { get; protected set; }
        public string Title { get; private set; }
        public string Text
        {
            get
            {
                // An optional node with non-blank text gets the suffix, so Name becomes Name
                // (OPCIONAL); null text comes back as an empty string.
                if (IsOptionalNode && !String.IsNullOrWhiteSpace(_Text)) { return $"{_Text} (OPCIONAL)"; }
                return _Text ?? "";
            }
        }
        public EDestinationType Destination { get; private set; }
        public bool IsFinalNode { get; private set; }
        private string _Text { get; set; }
        private bool _IsOptionalNode { get; set; }
        public bool IsUnconfirmedNode { get; private set; }

        public override string ToString()
        {
            return Text;
        }

        public bool IsOptionalNode
        {
            get
            {
                // Boolean, End, Selective, NextBlock, PropertyType, ResolutionType and Information
                // nodes are never optional, whatever flag they were built with.
                if (Type == ENodeType.Boolean || Type == ENodeType.End || Type == ENodeType.Selective
                    || Type == ENodeType.NextBlock || Type == ENodeType.PropertyType || Type == ENodeType.ResolutionType
                    || Type == ENodeType.Information)
                    return false;
                return _IsOptionalNode;
            }
        }

        public bool ExistData
        {
            get
            {
                // Information nodes count as having data regardless of InsertedValue.
                if (Type == ENodeType.Information) return true;
                return InsertedValue;
            }
        }

        public bool AllowNextNode
        {
            get
            {
                // NodePosition.next moves on only when this is true.
                return ExistData || IsOptionalNode;
            }
        }

        /// <summary>
        /// Without an override this getter-only auto-property returns 0.
        /// </summary>
        internal virtual int NextOrder { get; }

        internal NodeBase(int id, int id_father, int id_root, ENodeType type, string title, string text, bool is_final_node, bool is_optional_mode)
        {
            initialize(id, id_father, id_root, type, title, text, is_final_node, is_optional_mode);
        }

        private void initialize(int id, int id_father, int id_root, ENodeType type, string title, string text, bool is_final_node, bool is_optional_mode)
        {
            ID = id;
            IDFather = id_father;
            IDRoot = id_root;
            _Text = text;
            Type = type;
            InsertedValue = false;
            // Title stores the title argument.
            Title = title ?? "";
            // Destination and IsUnconfirmedNode have private setters that are only used here, so
            // they stay Without and false.
            Destination = EDestinationType.Without;
            IsFinalNode = is_final_node;
            _IsOptionalNode = is_optional_mode;
            IsUnconfirmedNode = false;
        }

        protected NodeBase pushData(NodeBase n)
        {
            return n;
        }

        public virtual NodeBase clone()
        {
            return null;
        }

        public virtual void empty()
        {

        }

    }
}
