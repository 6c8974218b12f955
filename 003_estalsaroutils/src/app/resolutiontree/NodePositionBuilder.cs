/*
 * Carries the NodeRegistry rows that NodePosition.buildTree hands to a new walk.
 */
using System.Collections.Generic;

namespace es.talsaro.utils.app.resolutiontree
{
    public class NodePositionBuilder
    {
        public List<NodeRegistry> Raw { get; set; }

        public NodePositionBuilder()
        {

        }
    }
}
