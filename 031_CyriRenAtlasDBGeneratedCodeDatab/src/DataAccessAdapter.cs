// Written by hand for this build (not generated): the data access adapter that 032 and 074 call,
// which the first commit lacks. It reaches the database through System.Data.SQLite.
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.SQLite;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific
{
	/// <summary>Data access adapter class, which controls the complete database interaction with the database for all objects.</summary>
	/// <remarks>The database is reached through System.Data.SQLite; catalog and schema names of the mappings are not used.</remarks>
	public partial class DataAccessAdapter : DataAccessAdapterBase
	{
		#region Public static members
		/// <summary>The name of the key in the *.config file of the executing application which contains the connection string.</summary>
		/// <remarks>Default: the value set in the LLBLGen Pro project properties</remarks>
		public static string ConnectionStringKeyName = "Main.ConnectionString";
		#endregion

		/// <summary>CTor</summary>
		public DataAccessAdapter() : this(ReadConnectionStringFromConfig(), false)
		{
		}

		/// <summary>CTor</summary>
		/// <param name="keepConnectionOpen">when true, the DataAccessAdapter will not close an opened connection. Use this for multi action usage.</param>
		public DataAccessAdapter(bool keepConnectionOpen) : this(ReadConnectionStringFromConfig(), keepConnectionOpen)
		{
		}

		/// <summary>CTor</summary>
		/// <param name="connectionString">The connection string to use when connecting to the database.</param>
		public DataAccessAdapter(string connectionString) : this(connectionString, false)
		{
		}

		/// <summary>CTor</summary>
		/// <param name="connectionString">The connection string to use when connecting to the database.</param>
		/// <param name="keepConnectionOpen">when true, the DataAccessAdapter will not close an opened connection. Use this for multi action usage.</param>
		public DataAccessAdapter(string connectionString, bool keepConnectionOpen) : base(PersistenceInfoProviderSingleton.GetInstance())
		{
			this.ConnectionString = connectionString;
			this.KeepConnectionOpen = keepConnectionOpen;
		}

		/// <summary>Creates a new physical connection object.</summary>
		/// <param name="connectionString">Connectionstring to use for the new connection object</param>
		/// <returns>IDbConnection implementing connection object.</returns>
		protected override DbConnection CreateNewPhysicalConnection(string connectionString)
		{
			return new SQLiteConnection(connectionString);
		}

		/// <summary>Reads the value of the setting with the key ConnectionStringKeyName from the *.config file and stores it locally.</summary>
		/// <returns>connection string read</returns>
		private static string ReadConnectionStringFromConfig()
		{
			string connectionString = ConfigurationManager.AppSettings[ConnectionStringKeyName];
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new ConfigurationErrorsException("The appSetting '" + ConnectionStringKeyName + "' holds no connection string.");
			}
			return connectionString;
		}
	}
}
