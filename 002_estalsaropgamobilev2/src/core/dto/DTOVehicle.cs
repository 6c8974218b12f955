/*
 * Describes a vehicle that maps to the local vehicles table through the DB attributes and to
 * serialized data through the data contract names id, description and plate. UIDProvider and
 * IDRemote together form the primary key; Locked and UpdateState carry no DB or DataMember
 * attributes.
 */
using es.talsaro.utils.dataaccess;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    [DBTable(Name = "vehicles")]
    internal class DTOVehicle : ISynchronizableRow
    {
        internal const string TAG = "DTOVehicle";

        internal const string FilterUIDProvider = "DTOVehicleUIDProvider";
        internal const string IndexUIDProvider = "DTOVehicleUIDProvider";

        internal bool Locked { set; get; }

        /// <summary>
        /// Part of the composite key; it has no DataMember, so the data contract serializer leaves
        /// it out.
        /// </summary>
        [DBFilter(Name = FilterUIDProvider)]
        [DBIndex(Name = IndexUIDProvider)]
        [DBField(FieldName = "uid_provider", Type = ParamType.String, IsPrimaryKey = true)]
        [DBForeignKey(Name = "vehicles_uid_provider_to_providers")]
        public string UIDProvider { get; set; }

        [DataMember(Name = "id")]
        [DBField(FieldName = "id_remote", Type = ParamType.Integer, IsPrimaryKey = true)]
        public int IDRemote { get; set; }

        [DataMember(Name = "description")]
        [DBField(FieldName = "description", Type = ParamType.String)]
        public string Description { get; set; }

        [DataMember(Name = "plate")]
        [DBField(FieldName = "plate", Type = ParamType.String)]
        public string Plate { get; set; }

        public string UpdateState { get; set; }

        /// <summary>
        /// Gives "Description (Plate)", so Van and 1234ABC become "Van (1234ABC)";
        /// vehicleInfoComplete returns the same string.
        /// </summary>
        public override string ToString()
        {
            return this.Description + " (" +this.Plate + ")";
        }

        public string vehicleInfoComplete
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Compares only IDRemote, Description and Plate, so two vehicles that differ just in
        /// provider or Locked count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
     
            DTOVehicle other = (DTOVehicle) obj;

            return IDRemote == other.IDRemote && 
                   string.Equals(Description, other.Description) &&
                   string.Equals(Plate, other.Plate);
        }

        /// <summary>
        /// Turns Locked into the string "lock" or "unlock".
        /// </summary>
        public string Info
        {
            get
            {
                return (this.Locked ? "lock" : "unlock");
            }
        }
    }
}
