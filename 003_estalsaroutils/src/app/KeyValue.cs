/*
 * Base for key/value rows mapped to a table by DBTable and DBField attributes, with every value
 * held in the string Value. Typed properties convert on each access: integers as decimal text,
 * booleans as "true"/"false", dates as a tick count, and objects as JSON through the JSon helper.
 * getValue finds an entry by key in an array.
 */
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.serialize;
using System;
using System.Text.Json;

namespace es.talsaro.utils.app
{
    [DBTable(Name = "")]
    public abstract class KeyValue
    {
        [DBField(FieldName = "id", Type = ParamType.Int32, IsAutoincrement = true, IsPrimaryKey = true)]
        public int ID { get; set; }
        [DBField(FieldName = "key", Type = ParamType.String, IsAutoincrement = false, IsPrimaryKey = false)]
        public String Key { get; set; }
        [DBField(FieldName = "value", Type = ParamType.String, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public String Value { get; set; }

        public bool IsEmpty => String.IsNullOrEmpty(Value);
        /// <summary>
        /// Empty or whitespace text reads as 0; other non-numeric text makes Convert.ToInt32 throw.
        /// </summary>
        public int ValueInt
        {
            get
            {
                if (String.IsNullOrEmpty(Value))
                    return 0;
                if (Value.Trim() == "")
                    return 0;
                else
                    return Convert.ToInt32(Value);
            }
            set
            {
                Value = value.ToString();
            }
        }
        public bool ValueBool
        {
            get
            {
                // Only the exact lowercase "true" is true; "True" or an empty value reads false.
                return "true".Equals(Value);
            }
            set
            {
                if (value)
                    Value = "true";
                else
                    Value = "false";
            }
        }
        /// <summary>
        /// Stored as ticks, so 1000 ticks is written as "1000"; an empty value reads as a DateTime
        /// of 0 ticks.
        /// </summary>
        public DateTime ValueDateTime
        {
            get
            {
                if (String.IsNullOrEmpty(Value))
                    return new DateTime(0);
                else
                    return new DateTime(Convert.ToInt64(Value));
            }
            set
            {
                Value = value.Ticks.ToString();
            }
        }
        /// <summary>
        /// Returns null for an empty value instead of deserializing.
        /// </summary>
        public T getComplexValue<T>() where T : class, new()
        {
            if (String.IsNullOrEmpty(Value))
                return null;
            else
                return JSon.deserializeJSON<T>(Value);
        }
        public void setComplexValue<T>(T o) where T : class
        {
            Value = JSon.serializeJSON<T>(o);
        }

        public override string ToString()
        {
            if (Value == null)
                return "";
            else
                return Value;
        }

        /// <summary>
        /// Linear search returning the first entry whose Key matches exactly; null for a null list
        /// or no match.
        /// </summary>
        public static KeyValue getValue(string key, KeyValue[] list)
        {
            KeyValue ret = null;
            if (list != null)
            { 
                for(int i = 0; i < list.Length; i++)
                {
                    if (key.Equals(list[i].Key))
                    {
                        ret = list[i];
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
