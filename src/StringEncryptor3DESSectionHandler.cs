#region NameSpaces

using System.Configuration;
using System.Xml;

#endregion NameSpaces

namespace Midebex.Enterprise.Encryption
{
	///<summary>
	/// Class to handle encrypted configuration file settings
	///</summary>	
	[System.Runtime.InteropServices.ComVisible(false)]
	public class StringEncryptor3DESSectionHandler : IConfigurationSectionHandler
	{
		///<summary>
		/// Constructor
		///</summary>	
		public StringEncryptor3DESSectionHandler()
		{
		}

		///<summary>
		/// IConfigurationHandler.Create
		///</summary>	
		public virtual object Create(object parent, object configContext, XmlNode section)
		{
			// A new object is made on each call, and all decryption runs in its constructor, so
			// key or format errors surface here.
			return new StringEncryptor3DESConfigData(parent, configContext, section);
		}
	}
}
