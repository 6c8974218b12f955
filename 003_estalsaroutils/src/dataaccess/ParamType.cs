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
        ByteArray
    }

    /// <summary>
    /// Delegates for reading and writing a property of a row.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate object object_getter(object reg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void void_setter(object reg, object value);
}
