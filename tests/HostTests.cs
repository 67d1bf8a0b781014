/*
 * Covers the host side of the library with a fixed key: before each test a known key file is
 * written, then removed after it. With that file in place, the tests check that GetConfig returns
 * the plain values of the encrypted section in testhost.dll.config. They also check that the
 * section handler refuses an attribute it does not know, and that the COM wrapper decrypts its own
 * output.
 */
#region Namespaces

using System;
using System.Configuration;
using System.IO;
using System.Xml;
using Xunit;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption.Tests
{
	///<summary>
	/// The hosts' side: the encrypted configuration section and the COM wrapper
	///</summary>
	public class HostTests : IDisposable
	{
		// the key that testhost.dll.config's values are encrypted under, as a KeySet
		private const string KEYSET = "M0QQAEyJb0Ka50utbuwEQHT8r9xqNu5c3mVrqPjwjSQUwNkEAAAAAgAAAN6fhfP97Yj1tzf3RUqpn3J8H4XO";
		private const string APPLICATION_NAME = "ConfigDataTests";
		/// <summary>
		/// This is the path an encryptor for APPLICATION_NAME reads its key from in its default
		/// directory, so the fixed key has to be written here.
		/// </summary>
		private readonly string _keyfileName = new StringEncryptor3DES(APPLICATION_NAME).KeyfileName;

		public HostTests()
		{
			// xUnit builds a new instance for each test, so this write and the delete in Dispose
			// bracket every test.
			File.WriteAllBytes(_keyfileName, Convert.FromBase64String(KEYSET));
		}

		public void Dispose()
		{
			File.Delete(_keyfileName);
		}

		[Fact]
		public void GetConfigDecryptsTheSection()
		{
			StringEncryptor3DESConfigData configData = StringEncryptor3DESConfigData.GetConfig();

			Assert.Equal("Server=db1;Database=Orders", configData.DataSourceName);
			Assert.Equal("orders_user", configData.BasicAuthUserName);
			Assert.Equal("s3cret!", configData.BasicAuthPassword);
			Assert.Equal("Server=db2;Database=WebState", configData.WebStateDataSourceName);
			Assert.Equal("Server=db3;Database=Errors", configData.ExceptionManagementDataSourceName);
		}

		[Fact]
		public void UnrecognizedAttributeIsRefused()
		{
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(AppContext.BaseDirectory, "testhost.dll.config"));
			XmlElement section = (XmlElement)config.SelectSingleNode("/configuration/encryptedData");
			// The section is taken from the same config file the test host reads and given one
			// extra attribute, so the refusal can come only from that attribute.
			section.SetAttribute("connectionTimeout", "30");

			ConfigurationException ex = Assert.Throws<ConfigurationException>(() => new StringEncryptor3DESSectionHandler().Create(null, null, section));
			Assert.Contains("connectionTimeout", ex.Message);
		}

		[Fact]
		public void ComWrapperEncryptsAndDecrypts()
		{
			_StringEncryptor3DESComWrapper comWrapper = new StringEncryptor3DESComWrapper();
			string encrypted = comWrapper.Encrypt("ComClient", "Server=db;Database=Com");

			Assert.Equal("Server=db;Database=Com", comWrapper.Decrypt("ComClient", encrypted));
			// Dispose deletes only APPLICATION_NAME's key file, so the ComClient one is removed
			// here.
			File.Delete(new StringEncryptor3DES("ComClient").KeyfileName);
		}
	}//HostTests
}
