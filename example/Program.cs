#region Namespaces

using System;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption.Example
{
	///<summary>
	/// Plays the library's hosts: a COM client of StringEncryptor3DESComWrapper,
	/// and an application whose config file holds the encrypted section
	///</summary>
	public class Program
	{
		private const string USAGE = "usage: Example encrypt <applicationName> <text> | decrypt <applicationName> <encryptedText> | config";

		///<summary>
		/// Runs the command that the arguments name
		///</summary>
		public static int Main(string[] args)
		{
			try
			{
				_StringEncryptor3DESComWrapper comWrapper = new StringEncryptor3DESComWrapper();

				if (args.Length == 3 && args[0] == "encrypt")
					Console.WriteLine(comWrapper.Encrypt(args[1], args[2]));
				else if (args.Length == 3 && args[0] == "decrypt")
					Console.WriteLine(comWrapper.Decrypt(args[1], args[2]));
				else if (args.Length == 1 && args[0] == "config")
				{
					StringEncryptor3DESConfigData configData = StringEncryptor3DESConfigData.GetConfig();
					Console.WriteLine("DataSourceName: " + configData.DataSourceName);
					Console.WriteLine("BasicAuthUserName: " + configData.BasicAuthUserName);
					Console.WriteLine("BasicAuthPassword: " + configData.BasicAuthPassword);
					Console.WriteLine("WebStateDataSourceName: " + configData.WebStateDataSourceName);
					Console.WriteLine("ExceptionManagementDataSourceName: " + configData.ExceptionManagementDataSourceName);
				}
				else
				{
					Console.Error.WriteLine(USAGE);
					return 2;
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}

			return 0;
		}//Main
	}//Program
}
