#region Namespaces

using System;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption
{
	/// <summary>
	/// COM wrapper interface for StringEncryptor3DESComWrapper 
	/// </summary>
	[System.Runtime.InteropServices.Guid("17628A98-5072-4c8f-981D-BE3739EE7091")]
	[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
	public interface _StringEncryptor3DESComWrapper
	{
		/// <summary>
		/// Encrypt COM Method
		/// </summary>
		[System.Runtime.InteropServices.DispId(1)]
		string Encrypt(string applicationName, string valueToEncrypt);

		/// <summary>
		/// Decrypt COM Method
		/// </summary>
		[System.Runtime.InteropServices.DispId(2)]
		string Decrypt(string applicationName, string valueToDecrypt);
 
	}//_StringEncryptor3DESComWrapper



	/// <summary>
	/// COM wrapper for StringEncryptor3DES library
	/// </summary>
	[System.Runtime.InteropServices.ProgId("Encryption.StringEncryptor3DESComWrapper")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class StringEncryptor3DESComWrapper : _StringEncryptor3DESComWrapper
	{

		///<summary>
		/// Constructor
		///</summary>	
		public StringEncryptor3DESComWrapper()
		{
		}

		///<summary>
		/// Decrypts encrypted data
		///</summary>	
		public string Decrypt(string applicationName, string valueToDecrypt)
		{
			string decryptedValue;

			try 
			{
				// A new instance per call, so the key file is read or created each time. With
				// "EnterpriseKeyValue" each call gets a new random key, so Encrypt output cannot
				// be decrypted by a later Decrypt call.
				IProtect protectWrapper = new StringEncryptor3DES(applicationName);
				decryptedValue = protectWrapper.Decrypt(valueToDecrypt);
			}
			catch(Exception ex) 
			{
				throw(ex);
			}

			return decryptedValue;
		}
	

		///<summary>
		/// Encrypts data
		///</summary>	
		public string Encrypt(string applicationName, string valueToEncrypt)
		{
			string encryptedValue;

			try
			{
				IProtect protectWrapper =  new StringEncryptor3DES(applicationName);
				encryptedValue = protectWrapper.Encrypt(valueToEncrypt);
			}
			catch(Exception ex)
			{
				throw(ex);
			}
			return encryptedValue;
		}
	}//StringEncryptor3DESComWrapper
}
