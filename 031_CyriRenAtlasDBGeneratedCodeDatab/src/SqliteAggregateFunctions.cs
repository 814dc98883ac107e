using System;
using System.Data.SQLite;
using System.Globalization;

namespace CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific
{
	/// <summary>SQL Server's STDEV and VAR aggregates (sample statistics, NULL for fewer than two values), which
	/// SQLite lacks, so that the queries the adapter builds run on SQLite as they ran on SQL Server.</summary>
	internal static class SqliteAggregateFunctions
	{
		private static bool _registered;
		private static readonly object _lock = new object();

		/// <summary>Registers the functions with System.Data.SQLite; connections opened afterwards have them.</summary>
		internal static void Register()
		{
			lock(_lock)
			{
				if(!_registered)
				{
					SQLiteFunction.RegisterFunction(typeof(StDevFunction));
					SQLiteFunction.RegisterFunction(typeof(VarFunction));
					_registered = true;
				}
			}
		}

		/// <summary>Running count, sum and sum of squares of the non-null values.</summary>
		private class Moments
		{
			public long Count;
			public double Sum;
			public double SumOfSquares;

			public object SampleVariance()
			{
				if(Count < 2)
				{
					return null;
				}
				double variance = (SumOfSquares - (Sum * Sum / Count)) / (Count - 1);
				return variance < 0 ? 0.0 : variance;
			}
		}

		private static void Add(object[] args, ref object contextData)
		{
			Moments moments = (Moments)contextData ?? new Moments();
			contextData = moments;
			if(args.Length == 0 || args[0] == null || args[0] is DBNull)
			{
				return;
			}
			double value = Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
			moments.Count++;
			moments.Sum += value;
			moments.SumOfSquares += value * value;
		}

		[SQLiteFunction(Name = "STDEV", Arguments = 1, FuncType = FunctionType.Aggregate)]
		private class StDevFunction : SQLiteFunction
		{
			public override void Step(object[] args, int stepNumber, ref object contextData)
			{
				Add(args, ref contextData);
			}

			public override object Final(object contextData)
			{
				object variance = contextData == null ? null : ((Moments)contextData).SampleVariance();
				return variance == null ? null : (object)Math.Sqrt((double)variance);
			}
		}

		[SQLiteFunction(Name = "VAR", Arguments = 1, FuncType = FunctionType.Aggregate)]
		private class VarFunction : SQLiteFunction
		{
			public override void Step(object[] args, int stepNumber, ref object contextData)
			{
				Add(args, ref contextData);
			}

			public override object Final(object contextData)
			{
				return contextData == null ? null : ((Moments)contextData).SampleVariance();
			}
		}
	}
}
