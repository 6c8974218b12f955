/*
 * Walks a resolution tree one node at a time, keeping the path from the root as a stack of built
 * nodes in Steps over the flat NodeRegistry list in Raw. The first call to next builds the root
 * row; later calls build the child of the current node whose order equals that node's NextOrder,
 * but only when the current node allows moving on. previous pops the last step and returnToRoot
 * clears them all. Raw has to be set through buildTree or loadNodes before next or previous, and
 * rows become node objects only when they are reached.
 */
using es.talsaro.utils.bases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace es.talsaro.utils.app.resolutiontree
{
    /// <summary>
    /// Results of next and previous: NewPositionAcquired when the path changed, NoData when the
    /// current node blocks moving on, and Error when there are no rows or no step to remove.
    /// </summary>
    public enum EPositionState
    {
        NewPositionAcquired = 0,
        Error = 2,
        NoData = 3
    }

    public class NodePosition
    {
        /// <summary>
        /// The last element is the current node and the first is the root; the list is never
        /// replaced, only changed in place.
        /// </summary>
        private List<NodeBase> Steps { get; } = new List<NodeBase>();
        private List<NodeRegistry> Raw { get; set; }

        public NodeBase CurrentPosition
        {
            get
            {
                if (Steps.Count == 0) return null;
                return Steps[Steps.Count - 1];
            }
        }

        public NodeBase FirstPosition
        {
            get
            {
                if (Steps.Count == 0) return null;
                return Steps[0];
            }
        }

        /// <summary>
        /// Tag and Version are free slots for callers; nothing in this class reads them.
        /// </summary>
        public object Tag { get; set; }

        public int Version { get; set; }

        public string Text
        {
            get
            {
                // Unlike CurrentPosition, which returns null, Text, Type and Destination throw on
                // an empty path.
                if (Steps.Count == 0) throw new EmptyArrayException("There is no element in the list");
                return Steps[Steps.Count - 1].Text;
            }
        }

        public ENodeType Type
        {
            get
            {
                if (Steps.Count == 0) throw new EmptyArrayException("There is no element in the list");
                return Steps[Steps.Count - 1].Type;
            }
        }

        public EDestinationType Destination
        {
            get
            {
                if (Steps.Count == 0) throw new EmptyArrayException("There is no element in the list");
                return Steps[Steps.Count - 1].Destination;
            }
        }

        internal NodePosition()
        {
        }

        public void returnToRoot()
        {
            Steps.Clear();
        }

        private NodeBase getLastStepPosition()
        {
            if (Steps.Count > 0)
            {
                return Steps[Steps.Count - 1];
            }
            return null;
        }

        public bool cursorIsFinalNode()
        {
            // An empty path counts as final.
            bool ret = true;
            NodeBase node = getLastStepPosition();
            if (node != null)
            {
                return node.IsFinalNode;
            }
            return ret;
        }

        public EPositionState next()
        {
            if (Raw.Count == 0) return EPositionState.Error;
            if (Steps.Count == 0)
            {
                // The root is the row with order 0 and IDFather 0.
                NodeBase n = buildNode(Raw.Where((reg) =>
                {
                    return reg.Order == 0 && reg.IDFather == 0;
                }).FirstOrDefault());
                Steps.Add(n);
                return EPositionState.NewPositionAcquired;
            }
            else if (CurrentPosition.AllowNextNode)
            {
                NodeBase n = buildNode(Raw.Where((reg) =>
                {
                    // For example, after a NodeBoolean with ID 5 is answered true, its NextOrder
                    // is 1, so the row with IDFather 5 and Order 1 is built.
                    return reg.IDFather == CurrentPosition.ID && reg.Order == CurrentPosition.NextOrder;
                }).FirstOrDefault());
                
                Steps.Add(n);
                return EPositionState.NewPositionAcquired;
            }
            // A current node that has no data and is not optional blocks the move.
            return EPositionState.NoData;
        }

        public EPositionState previous()
        {
            if (Raw.Count == 0) return EPositionState.Error;
            if (Steps.Count == 0) return EPositionState.Error;
            // Removing the root leaves the path empty, so the next call to next starts over at the
            // root.
            Steps.RemoveAt(Steps.Count - 1);
            return EPositionState.NewPositionAcquired;
        }

        public void loadNodes(List<NodeRegistry> raw)
        {
            // Existing steps are kept, even though they were built from the previous rows.
            Raw = raw;
        }

        /// <summary>
        /// Maps the row's type to the matching node class, passing ID, father, root, title, text
        /// and the final and optional flags; Destination, IDGoTo and IDSelectiveNode are not passed
        /// on.
        /// </summary>
        private NodeBase buildNode(NodeRegistry n)
        {
            NodeBase ret = null;
            switch (n.Type)
            {
                case ENodeType.Array: throw new NotImplementedException();
                case ENodeType.Boolean: ret = new NodeBoolean(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.BooleanStr: ret = new NodeBooleanString(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.CumulativeSelectiveStr: throw new NotImplementedException();
                case ENodeType.End: ret = new NodeEnd(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.GoTo: ret = new NodeGoTo(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.Image: throw new NotImplementedException();
                case ENodeType.Information: ret = new NodeInfo(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.NextBlock: ret = new NodeNewBlock(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
                case ENodeType.PropertyType: throw new NotImplementedException();
                case ENodeType.ResolutionType: throw new NotImplementedException();
                case ENodeType.Scale: throw new NotImplementedException();
                case ENodeType.Selective: throw new NotImplementedException();
                case ENodeType.SelectiveStr: throw new NotImplementedException();
                case ENodeType.Text: throw new NotImplementedException();
                case ENodeType.Time: ret = new NodeDateTime(n.ID, n.IDFather, n.IDRoot, n.Title, n.Text, n.IsFinal, n.IsOptional); break;
            }
            return ret;
        }

        public static NodePosition buildTree(NodePositionBuilder b)
        {
            // The builder's list is assigned by reference, so later changes to that list are seen
            // by the walk.
            return new NodePosition() { Raw = b.Raw };
        }
    }
}
