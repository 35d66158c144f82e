// Stand-in for the controller runtime's Eclr.TypeInfo: the element type code of a type handle
// (ECMA-335 II.23.1.16) and the field type handles of a value type, read here by reflection.
using System;
using System.Linq;
using System.Reflection;

namespace Eclr
{
    public static class TypeInfo
    {
        private const byte VALUETYPE = 0x11;
        private const byte CLASS = 0x12;
        private const byte SZARRAY = 0x1D;

        /// <summary>
        /// The element type code of the type behind a runtime type handle: BOOLEAN 0x02 to R8 0x0D
        /// and STRING 0x0E for the built-in types, SZARRAY for a one-dimensional array, VALUETYPE
        /// for any other value type (an enum included) and CLASS for anything else.
        /// </summary>
        public static byte GetType(IntPtr typeHandle)
        {
            Type type = FromHandle(typeHandle);
            if (type.IsEnum)
            {
                return VALUETYPE;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return 0x02;
                case TypeCode.Char: return 0x03;
                case TypeCode.SByte: return 0x04;
                case TypeCode.Byte: return 0x05;
                case TypeCode.Int16: return 0x06;
                case TypeCode.UInt16: return 0x07;
                case TypeCode.Int32: return 0x08;
                case TypeCode.UInt32: return 0x09;
                case TypeCode.Int64: return 0x0A;
                case TypeCode.UInt64: return 0x0B;
                case TypeCode.Single: return 0x0C;
                case TypeCode.Double: return 0x0D;
                case TypeCode.String: return 0x0E;
            }
            if (type.IsSZArray)
            {
                return SZARRAY;
            }
            return type.IsValueType ? VALUETYPE : CLASS;
        }

        /// <summary>
        /// The type handles of a type's instance fields, in declaration order.
        /// </summary>
        public static IntPtr[] GetFieldTypeHandles(IntPtr typeHandle)
        {
            return FromHandle(typeHandle)
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(field => field.MetadataToken)
                .Select(field => field.FieldType.TypeHandle.Value)
                .ToArray();
        }

        private static Type FromHandle(IntPtr typeHandle)
        {
            return Type.GetTypeFromHandle(RuntimeTypeHandle.FromIntPtr(typeHandle));
        }
    }
}
