/*
 * Maps an employee to the JSON keys id and name and also to the employees table, whose primary key
 * combines the remote id with the provider uid. UIDProvider and UpdateState are not data members,
 * so deserialized instances leave them unset until code assigns them.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Esta clase solo se usa internamente por metodos de AbstractDao y PGAAPI lo hacen abstraccto a los clientes
    /// de esta librería.
    /// </summary>
    [DataContract]
    [DBTable(Name = "employees")]
    internal class DTOEmploy : ISynchronizableRow
    {

        internal const string TAG = "DTOEmploy";
        internal const string FilterUIDProvider = "DTOEmployUIDProvider";
        internal const string IndexUIDProvider = "DTOEmployUIDProvider";

        [DataMember(Name = "id")]
        [DBField(FieldName = "id_remote", Type = ParamType.Int, IsPrimaryKey = true)]
        public int IDRemote { get; set; }

        /// <summary>
        /// Declared as a foreign key through the employees_uid_provider_to_providers constraint.
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.Varchar, IsPrimaryKey = true)]
        [DBForeignKey(Name = "employees_uid_provider_to_providers")]
        public string UIDProvider { get; set; }

        [DataMember(Name = "name")]
        [DBField(FieldName = "name", Type = ParamType.Varchar)]
        public string Name { get; set; }

        public string UpdateState { get; set; }

        public override bool Equals(object obj)
        {
            // If parameter is null, return false.
            if (obj == null)
            {
                return false;
            }

            DTOEmploy p = (DTOEmploy)obj;
            if ((object)p == null)
            {
                return false;
            }
            // Two employees are equal when remote id, name and provider uid all match.
            // string.Equals counts two nulls as equal.
            return (IDRemote == p.IDRemote) && string.Equals(Name, p.Name) && string.Equals(UIDProvider, p.UIDProvider);
        }
    }
}
