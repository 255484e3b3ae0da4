using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Encrypts elements of an XML document in place, and decrypts them again.
	/// </summary>
	public static class XmlUtil
	{
		/// <summary>
		/// Replaces each element with an EncryptedData element. Each element gets its own AES key,
		/// which is stored beside it protected by the Data Protection API of the current user.
		/// </summary>
		public static void EncryptXml(XmlDocument doc, List<XmlNode> elementsToEncrypt)
		{
			EncryptedXml encryptedXml = new EncryptedXml(doc);

			foreach (XmlElement element in elementsToEncrypt)
			{
				using (RijndaelManaged key = new RijndaelManaged())
				{
					EncryptedKey encryptedKey = new EncryptedKey();
					// DPAPI with CurrentUser scope means DecryptXml must run as the same Windows
					// user, or Unprotect throws.
					encryptedKey.CipherData = new CipherData(ProtectedData.Protect(key.Key, null, DataProtectionScope.CurrentUser));

					EncryptedData encryptedData = new EncryptedData();
					encryptedData.Type = EncryptedXml.XmlEncElementUrl;
					// The RijndaelManaged default is a 256-bit key with a 128-bit block, which
					// matches the AES-256 method named here.
					encryptedData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);
					encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
					// false encrypts the whole element, tag included, which is what the
					// XmlEncElementUrl type above declares.
					encryptedData.CipherData = new CipherData(encryptedXml.EncryptData(element, key, false));

					EncryptedXml.ReplaceElement(element, encryptedData, false);
				}
			}
		}

		/// <summary>
		/// Replaces each EncryptedData element written by EncryptXml with the element it holds.
		/// </summary>
		public static void DecryptXml(XmlDocument doc)
		{
			EncryptedXml encryptedXml = new EncryptedXml(doc);
			// The matches are copied first: ReplaceData changes the document, and the node list
			// from GetElementsByTagName follows those changes.
			List<XmlElement> encryptedElements = new List<XmlElement>();

			foreach (XmlElement element in doc.GetElementsByTagName("EncryptedData", EncryptedXml.XmlEncNamespaceUrl))
			{
				encryptedElements.Add(element);
			}

			foreach (XmlElement element in encryptedElements)
			{
				EncryptedData encryptedData = new EncryptedData();
				encryptedData.LoadXml(element);

				// Each clause is cast to KeyInfoEncryptedKey, the only kind EncryptXml writes.
				foreach (KeyInfoClause clause in encryptedData.KeyInfo)
				{
					using (RijndaelManaged key = new RijndaelManaged())
					{
						key.Key = ProtectedData.Unprotect(((KeyInfoEncryptedKey) clause).EncryptedKey.CipherData.CipherValue, null, DataProtectionScope.CurrentUser);
						encryptedXml.ReplaceData(element, encryptedXml.DecryptData(encryptedData, key));
					}
				}
			}
		}
	}
}
