/*
 * Builds a paged query request sent as JSON: a query string, paging through start and limit, field
 * selection, several booleans, an integer px value and a list of typed filters. Filters are
 * declared as the base DTOQueryFilter, and its KnownType attributes let the serializer write
 * DTOQueryFilter<Int32> and DTOQueryFilter<String> elements with their value member. A filter of
 * any other T is not a known type, and serializing it as an element of this array throws.
 */
using System;
using System.Runtime.Serialization;
using es.talsaro.pgamobile.v2.core.dto;
namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    class DTOQuery
    {
        [DataMember(Name = "query")]
        public string Query
        {
            get;
            set;
        }

        /// <summary>
        /// Paging starts at item Start and returns up to Limit items; both stay 0 unless set, and
        /// they are sent as 0 in that case.
        /// </summary>
        [DataMember(Name = "limit")]
        public int Limit
        {
            get;
            set;
        }

        [DataMember(Name = "start")]
        public int Start
        {
            get;
            set;
        }

        [DataMember(Name = "linkclients")]
        public bool LinkWithClients
        {
            get;
            set;
        }

        [DataMember(Name = "notlinkclaims")]
        public bool NotLinkWithClaims
        {
            get;
            set;
        }

        /// <summary>
        /// Sent as null when unset.
        /// </summary>
        [DataMember(Name = "fields")]
        public string[] Fields
        {
            get;
            set;
        }

        [DataMember(Name = "reduce")]
        public bool Reduce
        {
            get;
            set;
        }

        [DataMember(Name = "lite")]
        public bool LiteIfAvailable
        {
            get;
            set;
        }

        [DataMember(Name = "px")]
        public int Pixels
        {
            get;
            set;
        }

        [DataMember(Name = "filters")]
        public DTOQueryFilter[] Filters
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both field and type are required, so every filter needs them, even before a value is added.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DTOQueryFilter<Int32>))]
    [KnownType(typeof(DTOQueryFilter<String>))]
    public class DTOQueryFilter
    {
        [DataMember(Name = "field", IsRequired = true)]
        public string Filter
        {
            get;
            set;
        }

        [DataMember(Name = "type", IsRequired = true)]
        public string Type
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds the required value member; a typed T makes Int32 filters serialize as JSON numbers and
    /// String filters as JSON strings.
    /// </summary>
    [DataContract]
    public class DTOQueryFilter<T>:DTOQueryFilter
    {
        [DataMember(Name = "value", IsRequired = true)]
        public T Value
        {
            get;
            set;
        }
    }
}
