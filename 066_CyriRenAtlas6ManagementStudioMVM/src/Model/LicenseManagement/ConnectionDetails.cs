using System;
using System.Runtime.Serialization;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.ManagementStudio.MVM.Model.LicenseManagement
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Represents a connection string for remote ATLAS instance
	/// </summary>
	[DataContract(Namespace = "http://www.vendor.example/Atlas6")]
	public class ConnectionDetails
	{
		/// <summary>
		/// Server name to connect to
		/// </summary>
		private string _serverName = Environment.MachineName;
		[DataMember]
		public string ServerName
		{
			get => _serverName;
			set => _serverName = value;
		}

		/// <summary>
		/// Port number to connect to
		/// </summary>
		private int? _port = 9605;
		[DataMember]
		public int? Port
		{
			get => _port;
			set => _port = value;
		}

		/// <summary>
		/// Domain
		/// </summary>
		[DataMember]
		public string Domain { get; set; }

		/// <summary>
		/// UserName
		/// </summary>
		[DataMember]
		public string UserName { get; set; }

		/// <summary>
		/// Password
		/// </summary>
		[DataMember]
		public string Password { get; set; }

		/// <summary>
		/// Copies every data member, including the password, as a shallow field-by-field copy.
		/// </summary>
		internal void AssignFrom(ConnectionDetails other)
		{
			ServerName = other.ServerName;
			Port = other.Port;
			Domain = other.Domain;
			UserName = other.UserName;
			Password = other.Password;
		}
	}

}
