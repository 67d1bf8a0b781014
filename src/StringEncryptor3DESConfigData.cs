#region NameSpaces

using System;
using System.Configuration;
using System.Text;
using System.Xml;

#endregion NameSpaces

namespace Midebex.Enterprise.Encryption
{
	///<summary>
	/// Configuration data pertaining to encrypted connection information
	///</summary>	
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringEncryptor3DESConfigData
	{
		/// <summary>
		/// Encrypted Data Configuration Section
		/// </summary>
		public const string ENCRYPTED_DATA_CONFIG_SECTION = "encryptedData";

		/// <summary>
		/// Encrypted Data Application Name
		/// </summary>
		public const string ENCRYPTED_DATA_APPLICATIONNAME = "applicationName";

		/// <summary>
		/// Encrypted Data Datasource Name
		/// </summary>
		public const string ENCRYPTED_DATA_DSN = "dataSourceName";

		/// <summary>
		/// Encrypted Data Basic Authorization UserName
		/// </summary>
		public const string ENCRYPTED_DATA_USERID = "basicAuthUser";

		/// <summary>
		/// Encrypted Data Basic Authorization UserPassword
		/// </summary>
		public const string ENCRYPTED_DATA_USERPASSWORD = "basicAuthPassword";

		/// <summary>
		/// Encrypted Data Exception Management Data Source Name
		/// </summary>
		public const string ENCRYPTED_DATA_EXCEPTIONMANAGEMENT_DSN = "exceptionManagementDataSourceName";

		/// <summary>
		/// Encrypted Data Web State Data Source Name
		/// </summary>
		public const string ENCRYPTED_DATA_WEBSTATE_DSN = "webStateDataSourceName";

		private string _basicAuthPassword;		
		private string _basicAuthUserName;		
		private string _dataSourceName;		
		private string _exceptionManagementDataSourceName;		
		private string _webStateDataSourceName;		
			
		///<summary>
		/// Constructor
		///</summary>	
		public StringEncryptor3DESConfigData(object parent, object configContext, XmlNode section)
		{
			_dataSourceName = string.Empty;
			_basicAuthUserName = string.Empty;
			_basicAuthPassword = string.Empty;
			_webStateDataSourceName = string.Empty;
			_exceptionManagementDataSourceName = string.Empty;

			//Get each section value
			XmlNode ndDataSourceName = GetSectionValue(ref section, ENCRYPTED_DATA_DSN);
			// Each lookup removes its attribute from the section, so only unrecognized attributes
			// are left for the check at the end.
			XmlNode ndUserId = GetSectionValue(ref section, ENCRYPTED_DATA_USERID);
			XmlNode ndUserPassword = GetSectionValue(ref section, ENCRYPTED_DATA_USERPASSWORD);
			XmlNode ndAppName = GetSectionValue(ref section, ENCRYPTED_DATA_APPLICATIONNAME);
			XmlNode ndWebStateDSN = GetSectionValue(ref section, ENCRYPTED_DATA_WEBSTATE_DSN);
			XmlNode ndExceptionManagementDSN = GetSectionValue(ref section, ENCRYPTED_DATA_EXCEPTIONMANAGEMENT_DSN);

			// If no key file exists for this name, a new key is created, and values encrypted
			// under another key cannot be decrypted.
			string strAppName = string.Empty;

			//If the config file has an appname defined, use it.  Otherwise, use current
			//process name.
			if (ndAppName != null && ndAppName.Value.Length > 0)
				strAppName = ndAppName.Value;
			else
				strAppName = GetApplicationName();

			//Call the string encryption class to decrypt the values
			IProtect iProtect = new StringEncryptor3DES(strAppName);

			//Set the config values with the decryption process

			//Datasource value
			if (ndDataSourceName != null && ndDataSourceName.Value.Length > 0)
				_dataSourceName = iProtect.Decrypt(ndDataSourceName.Value);

			//User Id value
			if (ndUserId != null && ndUserId.Value.Length > 0)
				_basicAuthUserName = iProtect.Decrypt(ndUserId.Value);

			//Password value
			if (ndUserPassword != null && ndUserPassword.Value.Length >0)
				_basicAuthPassword =iProtect.Decrypt(ndUserPassword.Value);
			
			//WebStateDSN value
			if (ndWebStateDSN != null && ndWebStateDSN.Value.Length >0)
				_webStateDataSourceName = iProtect.Decrypt(ndWebStateDSN.Value);

			//ExceptionManagementDSN value
			if (ndExceptionManagementDSN != null && ndExceptionManagementDSN.Value.Length >0)
				_exceptionManagementDataSourceName = iProtect.Decrypt(ndExceptionManagementDSN.Value);

			//Error out if there are unknown attributeds.
			if (section != null && section.Attributes.Count != 0)
			{
				// Any attribute left was not consumed above; only the first is named.
				StringBuilder unrecognized = new StringBuilder();
				unrecognized.Append("Unrecognized attribute in config section <");
				unrecognized.Append(ENCRYPTED_DATA_CONFIG_SECTION);
				unrecognized.Append(">: ");
				unrecognized.Append(section.Attributes[0].Name);
				
				throw(new ConfigurationException(unrecognized.ToString()));
			}
		}

		///<summary>
		/// Get Application name of the calling process
		///</summary>	
		private string GetApplicationName()
		{
			// Empty on failure, which the StringEncryptor3DES constructor then rejects.
			string strAppName=string.Empty;
			string strFullSourceName="";
			char[] delimFile={'/'};
			char[] delimDir={'-'};

			// For an executable, "MyApp.exe" gives "MyApp".
			try
			{
				//Get the full call path
				strFullSourceName=AppDomain.CurrentDomain.FriendlyName;

				//If the following setting, ".appPath", exists, then the caller must be an asp.net 
				//application.  The application name will then be part of the full source name
				//(i.e. abc, where abc is the application name of 
				//http://server.example/apps/abc/abc.asmx).
				if (strFullSourceName.IndexOf(".exe") > 0 || AppDomain.CurrentDomain.GetData(".appPath") == null)
				{
					//Just remove the .exe from the code and return the application name.	
					strAppName=strFullSourceName.Replace(".exe",string.Empty);
				}
				else
				{	
					// For a web host, take the last '/' segment, then the text before the first
					// '-', e.g. ".../Root/abc-2" gives "abc".
					string[] arrSources=strFullSourceName.Split(delimFile);
					string strTemp = arrSources[arrSources.GetUpperBound(0)];
					
					//Remove suffixes from the directory (i.e. abc-1 , abc-2, etc.).
					arrSources=strTemp.Split(delimDir);
					strAppName=arrSources[0];
				}

			}
			catch
			{
				//If anything fails while getting the application name, return empty
				strAppName=string.Empty;
			}

			return strAppName;
		}

		///<summary>
		/// Get Config Data for String Encryptor
		///</summary>	
		public static StringEncryptor3DESConfigData GetConfig()
		{
			// this returns the value of the .config file pointed to by AppDomain.setup
			// in our case, it is either app.exe.config for EXE's
			// or web.config for ASP.NET
			if (System.Configuration.ConfigurationSettings.GetConfig(ENCRYPTED_DATA_CONFIG_SECTION) == null) 
			{
				// A missing section throws instead of returning null.
				throw new ConfigurationException("Encrypted data configuration section not found");				
			}
			else 
			{
				return (StringEncryptor3DESConfigData) System.Configuration.ConfigurationSettings.GetConfig(ENCRYPTED_DATA_CONFIG_SECTION);
			}
		}

		///<summary>
		/// Retrieves config values from .config file
		///</summary>	
		private XmlNode GetSectionValue(ref XmlNode section, string localName)
		{
			if (section != null )
			{
				XmlNode node;
				try 
				{
					// RemoveNamedItem returns null when the attribute is absent; any exception is
					// also treated as absent.
					node = section.Attributes.RemoveNamedItem(localName);
				}
				catch 
				{
					node = null;
				}

				return node;
			}

			// A null section leaves every value at its empty default.
			return null;
		}

		///<summary>
		/// Properties
		///</summary>	
		public string BasicAuthPassword
		{
			get  { return _basicAuthPassword; }
		}

		public string BasicAuthUserName
		{
			get  { return _basicAuthUserName; }
		}

		public string DataSourceName
		{
			get { return _dataSourceName; }
		}

		public string ExceptionManagementDataSourceName
		{
			get  { return _exceptionManagementDataSourceName; }
		}

		public string WebStateDataSourceName
		{
			get  { return _webStateDataSourceName; }
		}
	}
}
