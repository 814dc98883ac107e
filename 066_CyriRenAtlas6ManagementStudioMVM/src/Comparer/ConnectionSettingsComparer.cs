/*
 * Copies and compares the thirteen timeout, buffer-size and reader-quota values of
 * ConnectionSettings. AssignFrom copies exactly the values that Equals compares, so after
 * a.AssignFrom(b) the two compare equal whenever they share a runtime type. GetHashCode folds the
 * same values together, so any pair that Equals accepts gets the same hash.
 */
using System.Collections.Generic;
using CyriRen.Atlas6.Common.PCL.Client;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Comparer
{
	internal static class ConnectionSettingsExtensions
	{
		/// <summary>
		/// Overwrites each of the thirteen settings on serviceCopy with the value from
		/// currentService. Both arguments must be non-null.
		/// </summary>
		internal static void AssignFrom(this ConnectionSettings serviceCopy, ConnectionSettings currentService)
		{
			serviceCopy.CloseTimeout = currentService.CloseTimeout;
			serviceCopy.OpenTimeout = currentService.OpenTimeout;
			serviceCopy.SendTimeout = currentService.SendTimeout;
			serviceCopy.ReceiveTimeout = currentService.ReceiveTimeout;
			serviceCopy.UploadTimeout = currentService.UploadTimeout;
			serviceCopy.MaxReceivedMessageSize = currentService.MaxReceivedMessageSize;
			serviceCopy.MaxBufferPoolSize = currentService.MaxBufferPoolSize;
			serviceCopy.MaxBufferSize = currentService.MaxBufferSize;
			serviceCopy.ReaderQuotasMaxArrayLength = currentService.ReaderQuotasMaxArrayLength;
			serviceCopy.ReaderQuotasMaxBytesPerRead = currentService.ReaderQuotasMaxBytesPerRead;
			serviceCopy.ReaderQuotasMaxDepth = currentService.ReaderQuotasMaxDepth;
			serviceCopy.ReaderQuotasMaxNameTableCharCount = currentService.ReaderQuotasMaxNameTableCharCount;
			serviceCopy.ReaderQuotasMaxStringContentLength = currentService.ReaderQuotasMaxStringContentLength; 
		}
	}
	public class ConnectionSettingsComparer : IEqualityComparer<ConnectionSettings>
	{
		/// <summary>
		/// Both arguments must be non-null, because GetType is called on each. Objects of different
		/// runtime types are never equal, even when every value matches.
		/// </summary>
		public bool Equals(ConnectionSettings x, ConnectionSettings other)
		{
			// don't analyze if other type of object
			if (x.GetType() != other.GetType()) { return false; }

			// don't analyze if timeout settings are different
			if (!x.CloseTimeout.Equals(other.CloseTimeout)) return false;

			if (!x.OpenTimeout.Equals(other.OpenTimeout)) return false;

			if (!x.SendTimeout.Equals(other.SendTimeout)) return false;

			if (!x.ReceiveTimeout.Equals(other.ReceiveTimeout)) return false;

			if (!x.UploadTimeout.Equals(other.UploadTimeout)) return false;

			// not equal if buffer sizes or reader quotas are different
			if (x.MaxBufferSize != other.MaxBufferSize || x.ReaderQuotasMaxDepth != other.ReaderQuotasMaxDepth ||
				x.ReaderQuotasMaxStringContentLength != other.ReaderQuotasMaxStringContentLength ||
				x.ReaderQuotasMaxArrayLength != other.ReaderQuotasMaxArrayLength || 
				x.ReaderQuotasMaxBytesPerRead != other.ReaderQuotasMaxBytesPerRead ||
				x.ReaderQuotasMaxNameTableCharCount != other.ReaderQuotasMaxNameTableCharCount ||
				x.MaxBufferPoolSize != other.MaxBufferPoolSize ||
				x.MaxReceivedMessageSize != other.MaxReceivedMessageSize)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The runtime type is left out of the hash. That is allowed, because objects that are not
		/// equal may share a hash.
		/// </summary>
		public int GetHashCode(ConnectionSettings obj)
		{
			var hashCode = 23;
			// XOR ignores order, and any two equal values cancel out: two fields both set to 65536
			// add nothing to the hash.
			hashCode ^= obj.MaxBufferSize ^ obj.ReaderQuotasMaxDepth ^ obj.ReaderQuotasMaxStringContentLength ^
				obj.ReaderQuotasMaxArrayLength ^ obj.ReaderQuotasMaxBytesPerRead ^ obj.ReaderQuotasMaxNameTableCharCount;
			// The 64-bit value is folded into an int by XORing its low and high 32 bits. For
			// 0x100000005 the halves 5 and 1 give 4.
			hashCode ^= (int) obj.MaxBufferPoolSize ^ (int) (obj.MaxBufferPoolSize >> 32);
			hashCode ^= (int) obj.MaxReceivedMessageSize ^ (int) (obj.MaxReceivedMessageSize >> 32);

			hashCode ^= obj.CloseTimeout.GetHashCode();

			hashCode ^= obj.OpenTimeout.GetHashCode();

			hashCode ^= obj.SendTimeout.GetHashCode();

			hashCode ^= obj.ReceiveTimeout.GetHashCode();

			hashCode ^= obj.UploadTimeout.GetHashCode();

			return hashCode;
		}
	}
}
