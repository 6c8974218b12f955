/*
 * Abstract base for a stored log entry: each subclass names its table through a DBTable attribute
 * and inherits these attributed properties, which map the shared columns, their indexes and a type
 * filter.
 */
using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {

    public abstract class DTOLog {

       internal const string TAG = "DTOLog";

        // Estos son los filtros de tipo
        public const string FilterType = "DTOLogType";

        [DBIndex(Name="idlog"), DBField(FieldName="id", IsPrimaryKey=true, IsAutoincrement=true, Type=ParamType.Int32)]
        public int ID {
            get; set;
        }


	    [DBIndex(Name="log_time"), DBField(FieldName="log_time",Type = ParamType.DateTime)]
	    public DateTime Time
	    {
		    get;
		    set;
	    }

        /// <summary>
        /// The log type is stored as an Int32 column, and it is the only property here tagged with
        /// the filter named by FilterType.
        /// </summary>
        [DBIndex(Name="log_type"), DBFilter(Name=DTOLog.FilterType), DBField(FieldName="log_type", Type=ParamType.Int32)]
        public ETypeLog Type {
            get;
            set;
        }

        /// <summary>
        /// Tag is the only column here marked as nullable, with an empty-string default.
        /// </summary>
        [DBField(FieldName="tag", Type=ParamType.String, AllowNull=true, DefaultValue="")]
        public string Tag {
            get;
            set;
        }


        [DBField(FieldName="description", Type=ParamType.String)]
        public string Description {
            get;
            set;
        }
    }
}
