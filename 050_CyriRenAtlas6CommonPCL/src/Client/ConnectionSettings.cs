/*
 * Carries serializable connection limits: timeouts, buffer and message sizes, and XML reader
 * quotas. The constructor fills in each default, and the open, close, send and receive timeouts,
 * the buffer pool size and the received message size are raised to a minimum whenever they are
 * set.
 */
using System;
using System.Runtime.Serialization;

namespace CyriRen.Atlas6.Common.PCL.Client
{
	[DataContract(Namespace = "http://www.cyriren.com.au/Atlas6")]
	public class ConnectionSettings
	{
		/// <summary>
		/// Defaults give five minutes for open, close and send, one hour for uploads and 23 hours
		/// 59 minutes for receiving.
		/// </summary>
		public static readonly TimeSpan DefaultCloseTimeout = new TimeSpan(0, 5, 0);
		public static readonly TimeSpan DefaultOpenTimeout = new TimeSpan(0, 5, 0);
		public static readonly TimeSpan DefaultSendTimeout = new TimeSpan(0, 5, 0);
		public static readonly TimeSpan DefaultReceiveTimeout = new TimeSpan(23, 59, 0);
		public static readonly TimeSpan DefaultUploadTimeout = new TimeSpan(1, 0, 0);

		/// <summary>
		/// Floor of 30 seconds that the four clamped timeout setters enforce.
		/// </summary>
		public static readonly TimeSpan MinimumCloseTimeout = new TimeSpan(0, 0, 30);
		public static readonly TimeSpan MinimumOpenTimeout = new TimeSpan(0, 0, 30);
		public static readonly TimeSpan MinimumSendTimeout = new TimeSpan(0, 0, 30);
		public static readonly TimeSpan MinimumReceiveTimeout = new TimeSpan(0, 0, 30);

		/// <summary>
		/// Each default size is 100 * 1024 * 1024 = 104,857,600.
		/// </summary>
		public static readonly long DefaultMaxBufferPoolSize = 100*1024*1024;
		public static readonly int DefaultMaxBufferSize = 100*1024*1024;
		public static readonly long DefaultMaxReceivedMessageSize = 100*1024*1024;

		public static readonly int DefaultReaderQuotasMaxDepth = 100*1024*1024;
		public static readonly int DefaultReaderQuotasMaxStringContentLength = 100*1024*1024;
		public static readonly int DefaultReaderQuotasMaxArrayLength = 100*1024*1024;
		public static readonly int DefaultReaderQuotasMaxBytesPerRead = 100*1024*1024;
		public static readonly int DefaultReaderQuotasMaxNameTableCharCount = 100*1024*1024;

		/// <summary>
		/// Floor of 1,048,576 bytes for the two clamped size setters.
		/// </summary>
		public static readonly long MinimumMaxReceivedMessageSize = 1024*1024;
		public static readonly long MinimumMaxBufferPoolSize = 1024*1024;


		/// <summary>
		/// Values are assigned through the setters, so the clamping runs here as well, and every
		/// default is already above its minimum.
		/// </summary>
		public ConnectionSettings()
		{
			ReceiveTimeout = DefaultReceiveTimeout;
			SendTimeout = DefaultSendTimeout;
			OpenTimeout = DefaultOpenTimeout;
			CloseTimeout = DefaultCloseTimeout;
			UploadTimeout = DefaultUploadTimeout;
			MaxBufferPoolSize = DefaultMaxBufferPoolSize;
			MaxBufferSize = DefaultMaxBufferSize;
			MaxReceivedMessageSize = DefaultMaxReceivedMessageSize;
			ReaderQuotasMaxDepth = DefaultReaderQuotasMaxDepth;
			ReaderQuotasMaxStringContentLength = DefaultReaderQuotasMaxStringContentLength;
			ReaderQuotasMaxArrayLength = DefaultReaderQuotasMaxArrayLength;
			ReaderQuotasMaxBytesPerRead = DefaultReaderQuotasMaxBytesPerRead;
			ReaderQuotasMaxNameTableCharCount = DefaultReaderQuotasMaxNameTableCharCount;
		}

		private TimeSpan _closeTimeout;
		[DataMember]
		public TimeSpan CloseTimeout
		{
			get { return _closeTimeout; }
			// Keeps the larger of the two tick counts, so a 10-second value is stored as 30
			// seconds.
			set { _closeTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumCloseTimeout.Ticks)); }
		}

		private TimeSpan _openTimeout;
		[DataMember]
		public TimeSpan OpenTimeout
		{
			get { return _openTimeout; }
			set { _openTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumOpenTimeout.Ticks)); }
		}

		private TimeSpan _sendTimeout;
		[DataMember]
		public TimeSpan SendTimeout
		{
			get { return _sendTimeout; }
			set { _sendTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumSendTimeout.Ticks)); }
		}

		private TimeSpan _receiveTimeout;
		[DataMember]
		public TimeSpan ReceiveTimeout
		{
			get { return _receiveTimeout; }
			set { _receiveTimeout = new TimeSpan(Math.Max(value.Ticks, MinimumReceiveTimeout.Ticks)); }
		}

		/// <summary>
		/// UploadTimeout has no minimum and takes any value as given.
		/// </summary>
		[DataMember]
		public TimeSpan UploadTimeout { get; set; }

		private long _maxReceivedMessageSize;
		[DataMember]
		public long MaxBufferPoolSize
		{
			get { return _maxBufferPoolSize; }
			// Keeps the larger value, so 512 KB is stored as 1,048,576.
			set { _maxBufferPoolSize = Math.Max(value, MinimumMaxBufferPoolSize); }
		}

		/// <summary>
		/// MaxBufferSize and the reader quotas are stored without clamping.
		/// </summary>
		[DataMember]
		public int MaxBufferSize { get; set; }

		private long _maxBufferPoolSize;
		[DataMember]
		public long MaxReceivedMessageSize
		{
			get { return _maxReceivedMessageSize; }
			set { _maxReceivedMessageSize = Math.Max(value, MinimumMaxReceivedMessageSize); }
		}

		[DataMember]
		public int ReaderQuotasMaxDepth { get; set; }

		[DataMember]
		public int ReaderQuotasMaxStringContentLength { get; set; }

		[DataMember]
		public int ReaderQuotasMaxArrayLength { get; set; }

		[DataMember]
		public int ReaderQuotasMaxBytesPerRead { get; set; }

		[DataMember]
		public int ReaderQuotasMaxNameTableCharCount { get; set; }

	}
}
