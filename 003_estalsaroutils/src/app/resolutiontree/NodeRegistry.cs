/*
 * One row of the resolution_nodes table that also serves as a JSON data contract, describing a
 * tree node by ids, child order, texts, type, destination and the final and optional flags. Each
 * property maps to a column through DBField and to a JSON name through DataMember. NodePosition
 * searches these rows to find the root and each next child, then builds node objects from them.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.utils.app.resolutiontree
{
    [DataContract]
    [DBTable(Name = "resolution_nodes")]
    public class NodeRegistry
    {
        [DataMember(Name = "id")]
        [DBField(FieldName = "id", IsPrimaryKey = true, Type = ParamType.Int32)]
        public int ID { get; set; }

        /// <summary>
        /// 0 marks a root row, which NodePosition.next looks for together with Order 0.
        /// </summary>
        [DataMember(Name = "idFather")]
        [DBField(FieldName = "id_father", Type = ParamType.Int32)]
        public int IDFather { get; set; }

        [DataMember(Name = "idRoot")]
        [DBField(FieldName = "id_root", Type = ParamType.Int32)]
        public int IDRoot { get; set; }

        [DataMember(Name = "idGoTo")]
        [DBField(FieldName = "id_goto", Type = ParamType.Int32)]
        public int IDGoTo { get; set; }

        [DataMember(Name = "idSelectiveNode")]
        [DBField(FieldName = "id_selective_node", Type = ParamType.Int32)]
        public int IDSelectiveNode { get; set; }

        /// <summary>
        /// Position among siblings; the walk picks the child whose order equals the parent node's
        /// NextOrder, so under a Boolean node false leads to 0 and true to 1.
        /// </summary>
        [DataMember(Name = "childOrder")]
        [DBField(FieldName = "child_order", Type = ParamType.Int32)]
        public int Order { get; set; }

        [DataMember(Name = "title")]
        [DBField(FieldName = "title", Type = ParamType.String)]
        public string Title { get; set; }

        [DataMember(Name = "text")]
        [DBField(FieldName = "text", Type = ParamType.String)]
        public string Text { get; set; }

        /// <summary>
        /// Stored as an integer column and read as ENodeType, so stored numbers have to match that
        /// enum's values.
        /// </summary>
        [DataMember(Name = "type")]
        [DBField(FieldName = "type", Type = ParamType.Int32)]
        public ENodeType Type { get; set; }

        [DataMember(Name = "destination")]
        [DBField(FieldName = "destination", Type = ParamType.Int32)]
        public EDestinationType Destination { get; set; }

        [DataMember(Name = "isFinal")]
        [DBField(FieldName = "is_final", Type = ParamType.Boolean)]
        public bool IsFinal { get; set; }

        [DataMember(Name = "isOptional")]
        [DBField(FieldName = "is_optional",  Type = ParamType.Boolean)]
        public bool IsOptional { get; set; }
    }
}
