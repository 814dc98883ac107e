/*
 * Resolves the control references in a query's range filters and writes the resolved values back
 * into those filters. ResolveQuery walks every server query of every master query.
 * ResolveServerQuery reads each filter's "RefersTo" attribute and asks the subclass's
 * GetControlValues for values, falling back to FallbackResolve when that is set. An unresolved
 * reference is recorded as missing, while a resolved reference with no values sets NoData.
 * IsContextual lives on the instance and each call overwrites it before resolving. The remaining
 * classes carry parameters and results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Query;
using CyriRen.Atlas6.Common.PCL.Query;

namespace CyriRen.Atlas6.CommonClient.AddIn.Common
{
	public delegate ResolveControlResult GetControlValueDelegate(ResolveControlParameter parameter);

	public delegate ResolveControlResult ResolveControlDelegate(string controlName);

	public abstract class ReferenceResolverBase
	{
		private bool IsContextual { get; set; }

		public abstract ResolveControlResult GetControlValues(ResolveControlParameter parameter);

		/// <summary>
		/// Optional; it is consulted only after GetControlValues fails to resolve a name.
		/// </summary>
		public ResolveControlDelegate FallbackResolve { private get; set; }

		public ResolveQueryResult ResolveQuery(ClientQuery clientQuery, bool isContextual)
		{
			IsContextual = isContextual;
			var result = new ResolveQueryResult();

			foreach (var master in clientQuery.UnionQuery.MasterQueries)
			{
				foreach (var server in master.ServerQueries)
				{
					var serverResult = ResolveServerQuery(server, isContextual);

					// Missing references from all server queries are appended, duplicates
					// included.
					result.MissingReferences.AddRange(serverResult.MissingReferences);

					// NoData is sticky: once any server query reports it, the whole query result
					// keeps it.
					if (serverResult.NoData)
					{
						result.NoData = true;
					}
				}
			}

			return result;
		}

		public ResolveQueryResult ResolveServerQuery(IServerQuery serverQuery, bool isContextual)
		{
			IsContextual = isContextual;
			var result = new ResolveQueryResult();

			foreach (var filter in serverQuery.GetRangeFields())
			{
				string referTo;
				if (filter.Attributes.TryGetValue("RefersTo", out referTo))
				{
					var referenceResult = ResolveReference(result, referTo);

					// A filter keeps its existing value when its reference is unresolved or yields
					// no values.
					if (referenceResult.IsResolved && referenceResult.Values.Any())
					{
						// Values are joined with commas and no spaces; for example, 1 and 2 become
						// "1,2".
						filter.Value = referenceResult.GetTextValues();
					}
				}
			}

			return result;
		}

		ResolveControlResult ResolveReference(ResolveQueryResult result, string referTo)
		{
			// Every "=" is removed, not only a leading one, so "=Region" becomes "Region".
			var controlName = referTo.Replace("=", String.Empty);
			var controlResult = GetControlValues(new ResolveControlParameter(controlName, IsContextual, true));

			if (!controlResult.IsResolved && FallbackResolve != null)
			{
				controlResult = FallbackResolve.Invoke(controlName);
			}

			if (controlResult.IsResolved)
			{
				if (!controlResult.Values.Any())
				{
					result.NoData = true;
				}
			}
			else
			{
				// The original text, including its "=", is what gets recorded as missing.
				result.MissingReferences.Add(referTo);
			}

			return controlResult;
		}
	}

	public class ResolveQueryResult
	{
		public bool NoData { get; set; }

		public List<string> MissingReferences => _missingReferences;

		readonly List<string> _missingReferences = new List<string>();

		public string GetError()
		{
			// For example, missing "=A" and "=B" give "Missing references: =A, =B"; with none, the
			// result is an empty string.
			return MissingReferences.Any()
				       ? $"Missing references: {String.Join(", ", MissingReferences)}"
				       : String.Empty;
		}
	}

	public class ResolveControlResult
	{
		List<object> _values;

		public List<object> Values
		{
			// Created on first read, so Values is never null, even after it has been set to null.
			get { return _values ?? (_values = new List<object>()); }
			set { _values = value; }
		}

		public bool IsResolved { get; set; }

		public string GetTextValues()
		{
			return String.Join(",", Values);
		}
	}

	public class ResolveControlParameter
	{
		public ResolveControlParameter(string controlName, bool isContextual, bool isFormatted)
		{
			ControlName = controlName;
			IsContextual = isContextual;
			IsFormatted = isFormatted;
		}

		public string ControlName { get; set; }
		public bool IsContextual { get; set; }
		public bool IsFormatted { get; private set; }
		public bool IsCheckExistOnly { get; set; }

		public ResolveControlParameter Copy()
		{
			// IsFormatted has a private setter, so the copy receives it through the constructor.
			return new ResolveControlParameter(ControlName, IsContextual, IsFormatted)
				       {
					       IsCheckExistOnly = IsCheckExistOnly
				       };
		}
	}

	public class RunQueryParameter
	{
		public RunQueryParameter(ClientQuery query)
		{
			Query = query;
			// A new parameter starts as a refresh; SetInsert switches it to false, and the setters
			// return this so calls can be chained.
			IsRefreshing = true;
		}

		private RunQueryParameter SetIsRefreshing(bool isRefreshing)
		{
			IsRefreshing = isRefreshing;
			return this;
		}

		public RunQueryParameter SetRefresh()
		{
			return SetIsRefreshing(true);
		}

		public RunQueryParameter SetInsert()
		{
			return SetIsRefreshing(false);
		}

		public ClientQuery Query { get; set; }
		public bool IsRefreshing { get; set; }

		public RunQueryParameter SetPreviousQuery(ClientQuery query)
		{
			PreviousQuery = query;
			return this;
		}


		public ClientQuery PreviousQuery { get; set; }
	}
}
