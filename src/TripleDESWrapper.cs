#region Namespaces

using System;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption
{
	// triple DES implementation of encrypt/decrypt: the key set as text
	internal partial class TripleDESWrapper
	{
		///<summary>
		/// Gets the key record that ExportKeyset writes, as Base64 text
		///</summary>	
		public string KeySet
		{
			get { return Convert.ToBase64String(GetExportableKeySet().FullRecord); }
		}//KeySet
	}//TripleDESWrapper
}
