/*
 * Drives StringEncryptor3DES mostly through IProtect, with every key file kept in a temporary
 * folder that is unique to each test instance. The tests cover a key file made on first Encrypt
 * and reused by a later instance, and refusal of missing or damaged key files. They also cover a
 * key that is kept in memory and exported through KeySet, the required application name and the
 * default key folder. Each test deletes the key files it creates.
 */
#region Namespaces

using System;
using System.IO;
using Xunit;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption.Tests
{
	///<summary>
	/// StringEncryptor3DES as callers use it, through IProtect, with a key file per application
	///</summary>
	public class StringEncryptor3DESTests
	{
		// a fresh folder name for each test, so that runs don't meet
		private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		/// <summary>
		/// Passing false for the last argument means the encryptor must find an existing key file,
		/// or throw if there is none.
		/// </summary>
		private IProtect NewEncryptor(string applicationName, bool createKeyFileIfNotPresent = true)
		{
			IProtect protect = new StringEncryptor3DES(applicationName, createKeyFileIfNotPresent);
			protect.KeyfileDirectory = _folder;
			return protect;
		}

		[Fact]
		public void EncryptCreatesKeyFileThatAnotherInstanceDecryptsWith()
		{
			IProtect first = NewEncryptor("Orders");
			// The folder does not exist yet, so Encrypt has to create the folder as well as the
			// key file.
			first.KeyfileDirectory = Path.Combine(_folder, "KeyFile");	// a folder not made yet
			string[] values = { "Server=db;Database=Orders", "", "p@ss word" };
			string[] encrypted = Array.ConvertAll(values, first.Encrypt);

			Assert.True(File.Exists(first.KeyfileName));
			Assert.NotEqual(values[0], encrypted[0]);
			// This instance may not create a key, so it can decrypt only with the file that the
			// first one wrote.
			IProtect second = NewEncryptor("Orders", false);
			second.KeyfileDirectory = first.KeyfileDirectory;
			Assert.Equal(values, Array.ConvertAll(encrypted, second.Decrypt));
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void MissingOrBadKeyFileIsRefused()
		{
			IProtect missing = NewEncryptor("Missing", false);
			Assert.Throws<FileNotFoundException>(() => missing.Encrypt("x"));
			// A refused Encrypt must not leave a new key file behind.
			Assert.False(File.Exists(missing.KeyfileName));

			StringEncryptor3DES generator = new StringEncryptor3DES("Generator");
			generator.KeyfileDirectory = _folder;
			// The valid key file is read as a template for damaged copies, then deleted so that
			// each case writes its own file.
			generator.GenerateKeyFile(generator.KeyfileName);
			byte[] key = File.ReadAllBytes(generator.KeyfileName);
			File.Delete(generator.KeyfileName);

			byte[] badHeader = (byte[])key.Clone();
			badHeader[0] ^= 0xFF;
			byte[] changedKey = (byte[])key.Clone();
			// A one-bit change at index 3 is expected to pass the header check and fail the
			// checksum instead.
			changedKey[3] ^= 0x01;
			(byte[] keyFile, string message)[] cases =
			{
				(badHeader, "Bad key: unrecognized header / version"),
				(key[..40], "Bad key: too short"),
				(changedKey, "Bad checksum on key"),
			};
			foreach ((byte[] keyFile, string message) in cases)
			{
				IProtect protect = NewEncryptor("Bad", false);
				File.WriteAllBytes(protect.KeyfileName, keyFile);
				// Assert.Throws matches the exact type, so these errors must be plain Exception
				// and not a subclass.
				Assert.Equal(message, Assert.Throws<Exception>(() => protect.Encrypt("x")).Message);
				File.Delete(protect.KeyfileName);
			}
		}

		[Fact]
		public void EnterpriseKeyIsKeptInMemoryAndExportedAsKeySet()
		{
			StringEncryptor3DES enterprise = new StringEncryptor3DES("enterpriseKEYVALUE");
			enterprise.KeyfileDirectory = _folder;
			string encrypted = enterprise.Encrypt("Server=db;Database=Enterprise");

			Assert.Equal("Server=db;Database=Enterprise", enterprise.Decrypt(encrypted));
			// Under this name no key file is written, but the exported KeySet, once written as
			// another application's key file, decrypts the same text.
			Assert.False(File.Exists(enterprise.KeyfileName));
			IProtect other = NewEncryptor("Other", false);
			File.WriteAllBytes(other.KeyfileName, Convert.FromBase64String(enterprise.KeySet));
			Assert.Equal("Server=db;Database=Enterprise", other.Decrypt(encrypted));
			File.Delete(other.KeyfileName);
		}

		[Fact]
		public void GeneratedKeyFileIsLoadedByLaterInstance()
		{
			StringEncryptor3DES generator = new StringEncryptor3DES("Generated");
			generator.KeyfileDirectory = _folder;
			generator.GenerateKeyFile(generator.KeyfileName);
			string encrypted = generator.Encrypt("secret");

			IProtect later = NewEncryptor("Generated", false);
			Assert.Equal("secret", later.Decrypt(encrypted));
			File.Delete(later.KeyfileName);
		}

		[Fact]
		public void ApplicationNameIsRequired()
		{
			// Null and empty names give the same error.
			Assert.Equal("applicationName is a required field.", Assert.Throws<Exception>(() => new StringEncryptor3DES(null)).Message);
			Assert.Equal("applicationName is a required field.", Assert.Throws<Exception>(() => new StringEncryptor3DES("")).Message);
		}

		[Fact]
		public void KeyFileDirectoryIsOnThePrimaryFixedDrive()
		{
			// The result depends on the machine: drive C must report as fixed, and the default
			// folder is expected on D.
			Assert.Equal(LocalMachine.DRIVE_FIXED, new LocalMachine().GetDiskType("C"));
			Assert.Equal(@"D:\KeyFile", new StringEncryptor3DES("DriveTest").KeyfileDirectory);
		}
	}//StringEncryptor3DESTests
}
