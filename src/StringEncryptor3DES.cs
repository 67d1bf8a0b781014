#region Namespaces

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion Namespaces

namespace Midebex.Enterprise.Encryption
{
	/// <summary>
	/// Provides drive information about the local machine.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class LocalMachine
	{

		/// <summary>
		/// The drive type cannot be determined.
		/// </summary>
		public const int DRIVE_UNKNOWN = 0;
		/// <summary>
		/// The root directory does not exist.
		/// </summary>
		public const int DRIVE_NO_ROOT_DIR = 1;
		/// <summary>
		/// The drive can be removed from the drive.
		/// </summary>
		public const int DRIVE_REMOVABLE = 2;
		/// <summary>
		/// The disk cannot be removed from the drive.
		/// </summary>
		public const int DRIVE_FIXED = 3;
		/// <summary>
		/// The drive is a remote (network) drive.
		/// </summary>
		public const int DRIVE_REMOTE = 4;
		/// <summary>
		/// The drive is a CD-ROM drive.
		/// </summary>
		public const int DRIVE_CDROM = 5;
		/// <summary>
		/// The drive is a RAM disk.
		/// </summary>
		public const int DRIVE_RAMDISK = 6;

		/// <summary>
		/// GetDriveType expects a root such as "D:" and returns one of the DRIVE_ constants above.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int GetDriveType(string lpRootPathName);


		/// <summary>
		/// Constructor - initializes the class.
		/// </summary>
		public LocalMachine()
		{
			
		}



		/// <summary>
		/// returns the type of the  disk. 
		/// </summary>
		/// <param name="directoryPath">Relative directory path</param>
		/// <returns>The disk type</returns>
		public int GetDiskType(string directoryPath)
		{
			int iRetVal = DRIVE_UNKNOWN;
			
			// Any exception, such as a null path or an empty root, yields DRIVE_UNKNOWN and is not
			// passed on.
			try
			{
				//check if the directory path contains proper drive information
				//if not append the drive infomation.
				string tmpPath=directoryPath;
				// A bare letter such as "D" becomes "D:", so GetFullPath resolves it on that drive
				// and not as a relative name under the current directory.
				if(directoryPath.IndexOf(":")==-1)
					tmpPath= directoryPath+":";
				string strRoot=System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(tmpPath));
				// The trailing separator is dropped, e.g. "D:\" becomes "D:".
				if(strRoot[strRoot.Length -1 ]=='\\')
					strRoot=strRoot.Substring(0,strRoot.Length -1);
				//Call the GetDriveType() API to find the type of the disk.
				iRetVal=GetDriveType(strRoot);  
			}
			catch 
			{
				iRetVal = DRIVE_UNKNOWN;
			}

			return iRetVal;

		}
	}

	/// <summary>
	/// Interface that provides base level encryption and decryption methods
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IProtect
	{
		///<summary>
		///  Decrypts the encrypted string.
		///</summary>
		string Decrypt(string valueToDecrypt);

		///<summary>
		///  Encyrpts the original string.
		///</summary>
		string Encrypt(string valueToEncrypt);

		string KeyfileDirectory { get; set; }

		string KeyfileName { get; }
	}//IProtect

	// triple DES implementation of encrypt/decrypt
	[System.Runtime.InteropServices.ComVisible(false)]
	internal partial class TripleDESWrapper
	{	
		// the key filestructure
		struct TripleDESKeyFileRecord
		{
			/// <summary>
			/// Compared byte by byte on every load, so changing these bytes makes existing key
			/// files unreadable.
			/// </summary>
			public static readonly byte[] KEYFILE_HDR_VERSION = { 0x33, 0x44, 0x10 };
			public const int KEYFILE_KEYLENGTH = 24;
			public const int KEYFILE_IVLENGTH = 8;
			public const int KEYFILE_CSLENGTH = 20;
			/// <summary>
			/// 63 = 3 header + 24 key + 8 IV + 8 for mode and padding (two Int32) + 20 SHA1
			/// checksum.
			/// </summary>
			public const int KEYFILE_RECLENGTH = 63;

			public byte[] Key;
			public byte[] IV;
			public byte[] CheckSum;
			public CipherMode Mode;
			public PaddingMode Padding;

			/// <summary>
			/// Fields are read in the same order FullRecord writes them; the two orders must stay
			/// in step.
			/// </summary>
			public TripleDESKeyFileRecord(Stream strm)
			{
				Key = new byte[KEYFILE_KEYLENGTH];
				IV = new byte[KEYFILE_IVLENGTH]; 
				CheckSum = new byte[KEYFILE_CSLENGTH];
			
				// read the header and make sure you know about this
				for (int i=0; i < KEYFILE_HDR_VERSION.Length; i++)
				{
					// ReadByte returns -1 at end of stream, which never matches, so a truncated
					// header throws here as well.
					int b = strm.ReadByte();
					if (b != KEYFILE_HDR_VERSION[i])
					{
						// error - the file was not read properly
						throw new Exception("Bad key: unrecognized header / version");
					}
				}

				// the buffer temporarily holds the int-sized values we store with
				// the key
				byte[] tmpbuf = new byte[8];
				// Any read returning fewer bytes than its field length counts as a short file;
				// there is no retry.
				if (	KEYFILE_KEYLENGTH != strm.Read(Key, 0, KEYFILE_KEYLENGTH)	||
					KEYFILE_IVLENGTH != strm.Read(IV, 0, KEYFILE_IVLENGTH)		||
					8 != strm.Read(tmpbuf, 0, 8) ||
					KEYFILE_CSLENGTH != strm.Read(CheckSum, 0, KEYFILE_CSLENGTH))
				{
					throw new Exception("Bad key: too short");
				}
				
				// read in the padding and mode
				Mode = (CipherMode) BitConverter.ToInt32(tmpbuf, 0);
				Padding = (PaddingMode) BitConverter.ToInt32(tmpbuf, 4);
			}

			/// <summary>
			/// Null arrays are skipped, so the record is 43 bytes while CheckSum is unset and 63
			/// once it is set.
			/// </summary>
			public byte[] FullRecord
			{
				get
				{
					ArrayList arraylist = new ArrayList(KEYFILE_RECLENGTH);
					arraylist.AddRange(KEYFILE_HDR_VERSION);
					if (Key != null)
						arraylist.AddRange(Key);
					if (IV != null)
						arraylist.AddRange(IV);
					arraylist.AddRange(BitConverter.GetBytes((int)Mode));
					arraylist.AddRange(BitConverter.GetBytes((int)Padding));
					if (CheckSum != null)
						arraylist.AddRange(CheckSum);
					return (byte[]) arraylist.ToArray(typeof(byte));
				}
			}
			
			public void WriteToStorage(Stream dest)
			{
				byte [] fullrec = FullRecord;
				// A key or IV of the wrong length, or a missing checksum, changes the total and is
				// rejected before anything is written.
				if (fullrec.Length != KEYFILE_RECLENGTH)
					throw new Exception ("Internal error: key wrong size");
				dest.Write(fullrec, 0, KEYFILE_RECLENGTH);
			}
		}

		public TripleDESWrapper(Stream src)
		{
			TripleDESKeyFileRecord rec = new TripleDESKeyFileRecord(src);

			// check the checksum
			HashAlgorithm sha = new SHA1Managed();
			// Hashes the 40 bytes after the header (key, IV, mode, padding). The range is the same
			// with or without the trailing checksum, so it matches the hash made in
			// GetExportableKeySet.
			byte[] checkSum = sha.ComputeHash(rec.FullRecord, 
				TripleDESKeyFileRecord.KEYFILE_HDR_VERSION.Length, 40);

			// Only the 20 stored bytes are compared, which is the SHA1 length.
			for (int i=0; i < rec.CheckSum.Length; i++)
			{
				if (rec.CheckSum[i] != checkSum[i])
				{
					throw new Exception("Bad checksum on key");
				}
			}

			_myCSP = new TripleDESCryptoServiceProvider();

			// 64 bit IV, 192 bit key
			_myCSP.KeySize = 192;
			// KeySize must be set before Key, because changing KeySize discards the current key.
			_myCSP.IV = rec.IV;
			_myCSP.Key = rec.Key;
			// Mode and padding come from the file, so CIPHER_MODE and PADDING_MODE only govern
			// newly generated keys.
			_myCSP.Mode = rec.Mode;
			_myCSP.Padding = rec.Padding;
		}

		public TripleDESWrapper(PaddingMode padMode, CipherMode cipherMode)
		{
			_myCSP = new TripleDESCryptoServiceProvider();

			// set random IV
			_myCSP.Padding = padMode;
			_myCSP.Mode = cipherMode;
			// Set before GenerateKey so the key is 24 bytes, matching KEYFILE_KEYLENGTH.
			_myCSP.KeySize = 192;
			_myCSP.GenerateIV();
			_myCSP.GenerateKey();
		}

		// write the key set to the stream
		public void ExportKeyset (Stream dest)
		{
			TripleDESKeyFileRecord rec = GetExportableKeySet();
			rec.WriteToStorage(dest);
		}

		// returns the key record, including checksum
		TripleDESKeyFileRecord GetExportableKeySet()
		{
			// CheckSum is still null here, so FullRecord is 43 bytes when hashed below.
			TripleDESKeyFileRecord rec = new TripleDESKeyFileRecord();
			rec.IV = _myCSP.IV;
			rec.Key = _myCSP.Key;
			rec.Mode = _myCSP.Mode;
			rec.Padding = _myCSP.Padding;
			HashAlgorithm sha = new SHA1Managed();	// must use SHA1, SHA1CryptoServiceProvider doesn't work with key rollover
			rec.CheckSum = sha.ComputeHash(rec.FullRecord, 
				TripleDESKeyFileRecord.KEYFILE_HDR_VERSION.Length, 40);
			return rec;
		}

		// return the encryptor and decryptor objects
		public ICryptoTransform Decryptor
		{
			get 
			{
				// Each access creates a new transform, so every Encrypt or Decrypt starts from the
				// IV.
				return _myCSP.CreateDecryptor();
			}
		}

		public ICryptoTransform Encryptor
		{
			get 
			{
				return _myCSP.CreateEncryptor();
			}
		}

		SymmetricAlgorithm _myCSP;

	}//TripleDESWrapper


	///<summary>
	/// String Encryptor Factory for creating IProtect interface based on Triple DES Algorithm
	///</summary>	
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringEncryptor3DES : IProtect
	{
		/// <summary>
		/// Application identifier
		/// </summary>
		public const string ENTERPRISE_APPLICATION_IDENTIFIER = "EnterpriseKeyValue";

		private const CipherMode CIPHER_MODE = CipherMode.CFB;
		private const string KEYFILE_DIRECTORY= "KeyFile";
		private const PaddingMode PADDING_MODE = PaddingMode.PKCS7;
		/// <summary>
		/// Drives are tried in this order, and the first fixed drive wins.
		/// </summary>
		private const string PRIMARY_KEYFILE_DRIVE_LETTER = "D";
		private const string SECONDARY_KEYFILE_DRIVE_LETTER = "C";
		private string _applicationName;
		private bool _byPassKeyFile;
		private bool _canCreateKeyFile;
		private TripleDESWrapper _cryptoWrapper;
		/// <summary>
		/// Used when the drive lookup throws, and as the start value before GetKeyFileDirectory
		/// runs.
		/// </summary>
		private static readonly string DEFAULT_KEYFILE_DIRECTORY;
		private string _keyFileDir;
		private string _keySet;

		static StringEncryptor3DES()
		{
			DEFAULT_KEYFILE_DIRECTORY=System.IO.Path.GetTempPath();
		}
		///<summary>
		/// Constructor instantiates IProtect interface of type TripleDES
		///</summary>	
		public StringEncryptor3DES(string applicationName) : this(applicationName, true)
		{
		}

		///<summary>
		/// Overload constructor that instantiates IProtect interface of type TripleDES
		///</summary>	
		public StringEncryptor3DES(string applicationName, bool createKeyFileIfNotPresent)
		{
			_keyFileDir = DEFAULT_KEYFILE_DIRECTORY;
			_keySet	= string.Empty;
			_byPassKeyFile = false;

			if ( (applicationName == null) || (applicationName.Length <= 0) )
				throw (new Exception("applicationName is a required field."));

			_applicationName=applicationName;
			_canCreateKeyFile = createKeyFileIfNotPresent;
			_keyFileDir = GetKeyFileDirectory();

			//if ENTERPRISE_APPLICATION_IDENTIFIER is specified as applicationName
			//Instantiate directly without Keyfile
			if (applicationName.ToLower().CompareTo(ENTERPRISE_APPLICATION_IDENTIFIER.ToLower())==0)
			{
				// The comparison ignores case. In this mode the key is generated in memory on Init
				// and never written, so ciphertext decrypts only with the same instance.
				_byPassKeyFile = true;
			}
		}

		///<summary>
		/// Decrypts valueToDecrypt
		///</summary>	
		public string Decrypt(string valueToDecrypt)
		{
			//Calls to Init() to initialize in case it has not been called prior to this call
			Init();

			//Converts the string to decrypt into byte array
			byte[] buff=new byte[Encoding.ASCII.GetByteCount(valueToDecrypt)];		
			// Ciphertext is Base64, so ASCII covers every valid character.
			Encoding.ASCII.GetBytes(valueToDecrypt, 0, valueToDecrypt.Length, buff, 0);

			//Instantiates the source stream
			Stream src=new MemoryStream(buff);

			//Instantiates the Base64 Decryption stream and chains it to the source stream
			Stream fromBase64=new CryptoStream(src, new FromBase64Transform(), CryptoStreamMode.Read);

			//Instatiates the TripleDES Encryption stream and chains it to the Base64 Decryption stream
			Stream dec=new CryptoStream(fromBase64, _cryptoWrapper.Decryptor, CryptoStreamMode.Read);

			//Instantiates a text reader and returns the decrypted string
			return new StreamReader(dec, Encoding.UTF8).ReadToEnd();
		}

		///<summary>
		/// Encrypts valueToEncrypt
		///</summary>	
		public string Encrypt(string valueToEncrypt)
		{

			//Calls to Init() to initialize in case it has not been called prior to this call
			Init();

			//Converts the string to encrypt into byte array
			byte[] buff=new byte[Encoding.UTF8.GetByteCount(valueToEncrypt)];
			// Encrypt runs UTF8, then 3DES, then Base64; Decrypt applies the inverse steps in
			// reverse order. Both chains must change together.
			Encoding.UTF8.GetBytes(valueToEncrypt, 0, valueToEncrypt.Length, buff, 0);

			//Instantiates the source stream
			Stream src=new MemoryStream(buff);

			//Instatiates the TripleDES Encryption stream and chains onto the source stream
			Stream enc=new CryptoStream(src, _cryptoWrapper.Encryptor, CryptoStreamMode.Read);

			//Instantiates the Base64 Encryption stream and chains onto the TripleDES Encryption stream
			Stream toBase64=new CryptoStream(enc, new ToBase64Transform(), CryptoStreamMode.Read);

			//Instantiates a text reader and returns the encrypted string
			return new StreamReader(toBase64, Encoding.ASCII).ReadToEnd();

		}

		///<summary>
		/// Returns keyfile directory
		///</summary>	
		private string GetKeyFileDirectory()
		{
			string[] arrKeyFileDriveLetter={PRIMARY_KEYFILE_DRIVE_LETTER,SECONDARY_KEYFILE_DRIVE_LETTER};

			StringBuilder sbKeyFileDirectory = new StringBuilder();

			try
			{
				//instantiate here rather than in static constructor because of 
				//p. 147 - Advanced .NET Programing (ISBN: 1-890774-55-0) 
                // which states that memory leaks may occur if instantiated in a 
				// static constructor
				LocalMachine localMachine=new LocalMachine();

				string keyFileDriveLetter=string.Empty;

				//Loop through the list of drive letters for keyfiles
				for (int iKeyFileDrive=0; iKeyFileDrive < arrKeyFileDriveLetter.Length; iKeyFileDrive++)
				{
					// If neither drive is fixed, the loop ends with the last letter, C. The result
					// is e.g. "D:\KeyFile".
					keyFileDriveLetter=arrKeyFileDriveLetter[iKeyFileDrive];

					//Check the drive type of the KeyFile drive
					//if greater than zero and of type Fixed select the drive
					if(localMachine.GetDiskType(keyFileDriveLetter) == LocalMachine.DRIVE_FIXED)
						break;
				}

				//if none of the drives selected for keystore select the default C drive
				if (keyFileDriveLetter == string.Empty)
					keyFileDriveLetter=SECONDARY_KEYFILE_DRIVE_LETTER;

				sbKeyFileDirectory.Append(keyFileDriveLetter);
				sbKeyFileDirectory.Append(@":\");
				sbKeyFileDirectory.Append(KEYFILE_DIRECTORY);
			}
			catch
			{
				// Any exception during the lookup falls back to the temp path.
				sbKeyFileDirectory.Append(DEFAULT_KEYFILE_DIRECTORY);
			}
				
			//return the keyfile directory	
			return sbKeyFileDirectory.ToString();
		}//GetKeyFileDirectory

		///<summary>
		/// Initializes the TripleDES provider
		///</summary>	
		public void Init()
		{
			//Initialized only once
			if (_cryptoWrapper == null) 
			{
				// The key file path is read at the first Init, so a new KeyfileDirectory takes
				// effect only if set before the first Encrypt or Decrypt.
				if (!_byPassKeyFile)
				{
					if (System.IO.File.Exists(KeyfileName))
					{
						//If keyfile exists load the TripleDES provider from the keyfile
						Stream srcKey = System.IO.File.OpenRead(KeyfileName);
						try
						{
							// The stream is closed even when the header, length or checksum check
							// throws.
							_cryptoWrapper = new TripleDESWrapper(srcKey);
						}
						finally
						{
							srcKey.Close();
						}
					}
					else	//generate the keyfile if specified at instantiation
					{
						// A new random key is written; values encrypted under an earlier key
						// cannot be decrypted with it.
						if (_canCreateKeyFile)	//Generate keyfile if specified at instantiation
							GenerateKeyFile(KeyfileName);
						else
							throw new System.IO.FileNotFoundException("No key file : \"" + KeyfileName);
					}
				}
				else //bypass keyfile by the value of "EnterpriseKeyValue" in applicationName
				{
					_cryptoWrapper = new TripleDESWrapper(PADDING_MODE, CIPHER_MODE);
					_keySet = _cryptoWrapper.KeySet;
				}
			}
		}//Init

		///<summary>
		/// Generates a keyfile based on the filename, keyfn
		///</summary>	
		public void GenerateKeyFile(string keyFn)
		{
			// Replaces the current key with a fresh random one before it is written.
			_cryptoWrapper = new TripleDESWrapper(PADDING_MODE, CIPHER_MODE);
			//create the keyfile directory on first use
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(keyFn)));
			Stream destKey = System.IO.File.OpenWrite(keyFn);
			_cryptoWrapper.ExportKeyset(destKey);
			destKey.Close();
		}//GenerateKeyFile

		///<summary>
		/// Gets or sets the keyfile directory
		///</summary>	
		public string KeyfileDirectory
		{
			get { return _keyFileDir; }
			set { _keyFileDir = value; }
		}//KeyFileDirectory

		///<summary>
		/// Gets the filename of the keyfile
		///</summary>	
		public string KeyfileName
		{
			get 
			{
				StringBuilder sbKeyfileName = new StringBuilder();
				// e.g. "D:\KeyFile" and "Payroll" give "D:\KeyFile\Payroll.key".
				sbKeyfileName.Append(_keyFileDir);
				sbKeyfileName.Append(@"\");
				sbKeyfileName.Append(_applicationName);
				sbKeyfileName.Append(".key");
				return sbKeyfileName.ToString();
			}
		}//KeyfileName

		///<summary>
		/// Gets Keyset
		///</summary>	
		public string KeySet
		{
			get  {return _keySet;}
		}
	}//StringEncryptor3DES
}
