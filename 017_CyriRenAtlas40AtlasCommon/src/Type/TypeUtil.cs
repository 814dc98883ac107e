/*
 * Maps a type-name string to its CLR type. Unknown names and null fall back to string.
 */
using System;

namespace CyriRen.Atlas40.AtlasCommon.Type
{
	public static class TypeUtil
	{
		public static System.Type DataType(string type)
		{
			System.Type t = typeof(string);
			// Matching is exact and case-sensitive, so "real" maps to string. "Date" and
			// "DateTime" share one branch, and null takes the default branch.
			switch (type)
			{
				case "Real":
                    t = typeof(double);
					break;
				case "Int64":
					t = typeof(Int64);
					break;
				case "Date":
				case "DateTime":
					t = typeof(DateTime);
					break;
				case "Time":
                    t = typeof(Time);
					break;
				case "Integer":
					t = typeof(Int32);
					break;
				default:
					t = typeof(string);
					break;
			}

			return t;
		}
	}
}
