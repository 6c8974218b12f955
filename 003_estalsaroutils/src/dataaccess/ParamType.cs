/*
 * Column and parameter types for database fields. The uppercase and alternative names are aliases
 * that share a base member's value, so Varchar and TEXT equal String, and BigInt equals Int64.
 */
using System;
using System.Runtime.InteropServices;

namespace es.talsaro.utils.dataaccess
{
    public enum ParamType
    {
        Decimal,
        String,
        Int16,
        Int32,
        Int64,
        Boolean,
        DateTime,
        ByteArray,
        TEXT = String, Text = String, Varchar = String, STRING = String, PARAM_STRING = String,
        Int = Int32, INT = Int32, INTEGER = Int32, Integer = Int32,
        LONG = Int64, BigInt = Int64,
        BOOLEAN = Boolean
    }

    /// <summary>
    /// Delegates that read and write a value on a record object, marked with the C calling
    /// convention for marshaling as unmanaged function pointers.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate object object_getter(object reg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void void_setter(object reg, object value);
}
