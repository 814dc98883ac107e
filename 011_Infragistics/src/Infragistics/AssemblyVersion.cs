namespace Infragistics
{
	internal static class AssemblyVersion
	{
		public const string MajorMinor = "12.2";
		public const string Build = "20122";
		public const string Revision = "2022";
		/// <summary>
		/// Version is its own literal rather than MajorMinor, Build and Revision joined, so it must
		/// be edited in step with them.
		/// </summary>
		public const string Version = "12.2.20122.2022";
		public const string CompanyName = "Infragistics Inc.";
		public const string EndCopyrightYear = "2012";
		public const string SatelliteContractVersion = "12.2.0.0";
		public const string Configuration = "Release";

		internal const string PublicKeyToken_WPF = "7dd5c3163f2cd0cb";
		internal const string PublicKey_WPF = "002400000480000094000000060200000024000052534131000400000100010001afa6285b0af5cdd03aa2b6fdaf33fc4759cf9cd9bcf8b778ae60b9fcf71fc8126b78dbf930519614013b7999297907dd9c00bcc487a14f4c6733fe9adb96c053f005d7148f1666fcb882a0f9ba4307c85694b3322889dab357ad5cefd72ccc45e1b6973bdd2f15b2a300077b8d9de30739200887c5407c8a68c90345cbc4f1";
		
		/// <summary>
		/// These hold the same values as the WPF pair above, so a change to one pair must be
		/// mirrored in the other.
		/// </summary>
		internal const string PublicKeyToken = "7dd5c3163f2cd0cb";
		internal const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010001afa6285b0af5cdd03aa2b6fdaf33fc4759cf9cd9bcf8b778ae60b9fcf71fc8126b78dbf930519614013b7999297907dd9c00bcc487a14f4c6733fe9adb96c053f005d7148f1666fcb882a0f9ba4307c85694b3322889dab357ad5cefd72ccc45e1b6973bdd2f15b2a300077b8d9de30739200887c5407c8a68c90345cbc4f1";

        /// <summary>
        /// Prefix plus a component name plus suffix gives names like AssemblyRef.AssemblyName; the
        /// suffix repeats MajorMinor after a dot.
        /// </summary>
        public const string AssemblyNamePrefix = "InfragisticsWPF4";
		public const string AssemblyNameSuffix = ".v12.2";
	}
}
