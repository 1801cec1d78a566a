/*
 * Reports whether a runtime type is numeric by checking its type code against the eleven integral,
 * floating-point and decimal codes.
 */
using System;

namespace Renvarel.Extensions
{
	public static class TypeExtensions
	{
		public static bool IsNumeric(this Type type)
		{
			var typeCode = Type.GetTypeCode(type);

			switch (typeCode)
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Single:
					return true;
				// Char, Boolean, nullable types and a null type land here, while an enum type
				// returns true because GetTypeCode reports its underlying integer code.
				default:
					return false;
			}
		}
	}
}
