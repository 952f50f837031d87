/*
 * Describes where a document's text came from: file name, type, converter, OCR flag and page,
 * symbol and size counts. It maps these to and from the attributes of a SourceInfo element. Unset
 * strings are null and unset counts are -1 in memory. When writing, null strings are replaced by
 * "Unknown" on the object itself, and OCR is written as YES or NO.
 */
using System;
using System.Xml;

namespace Ralrilor.Digest
{
	public class SourceInfo
	{
		#region Xml identifiers

		public const string NameElementRoot = "SourceInfo";
		private const string NameAttributeFilename = "FileName";
		private const string NameAttributeTypeID = "Type";
		private const string NameAttributeConverterID = "Converter";
		private const string NameAttributeOCR = "OCR";
		private const string NameAttributePages = "Pages";
		private const string NameAttributeSymbols = "Symbols";
		private const string NameAttributeSize = "Size";

		private const string AttributeValueYes = "YES";
		private const string AttributeValueNo = "NO";

		#endregion
		
		public string FileName = null;
		public string TypeID = null;
		public string Converter = null;
		public bool OCR = false;
		public int Pages = -1;
		public int Symbols = -1;
		public int Size = -1;

		public SourceInfo()
		{
		}

		public SourceInfo(XmlElement root)
		{
			LoadFromXmlDocument(root);
		}

		public SourceInfo(XmlDocument doc)
			: this(doc.DocumentElement)
		{
		}

		/// <summary>
		/// The resolver is nulled before parsing so external resources are not fetched.
		/// </summary>
		public SourceInfo(string xmlString)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			LoadFromXmlDocument(doc.DocumentElement);
		}

		/// <summary>
		/// XmlHelper.CheckElementName validates the element name first, and absent attributes fall
		/// back to null, false or -1.
		/// </summary>
		private void LoadFromXmlDocument(XmlElement root)
		{
			XmlHelper.CheckElementName(root, NameElementRoot);

			FileName = XmlHelper.GetStringAttribute(root, NameAttributeFilename, null);
			TypeID = XmlHelper.GetStringAttribute(root, NameAttributeTypeID, null);
			Converter = XmlHelper.GetStringAttribute(root, NameAttributeConverterID, null);
			OCR = XmlHelper.GetBoolAttribute(root, NameAttributeOCR, false);
			Pages = XmlHelper.GetIntAttribute(root, NameAttributePages, -1);
			Symbols = XmlHelper.GetIntAttribute(root, NameAttributeSymbols, -1);
			Size = XmlHelper.GetIntAttribute(root, NameAttributeSize, -1);
		}

		/// <summary>
		/// Pages, Symbols and Size are always written, even when -1, so a default instance writes
		/// Pages="-1".
		/// </summary>
		public void FillXmlElement(XmlElement root)
		{
			SetValuesIfNotExist();
			if (FileName != null)
			{
				XmlHelper.AppendAttribute(root, NameAttributeFilename, FileName);
			}
			if (TypeID != null)
			{
				XmlHelper.AppendAttribute(root, NameAttributeTypeID, TypeID);
			}
			if (Converter != null)
			{
				XmlHelper.AppendAttribute(root, NameAttributeConverterID, Converter);
			}
			if (OCR)
			{
				XmlHelper.AppendAttribute(root, NameAttributeOCR, AttributeValueYes);
			}
			else
			{
				XmlHelper.AppendAttribute(root, NameAttributeOCR, AttributeValueNo);
			}
			XmlHelper.AppendAttribute(root, NameAttributePages, "" + Pages);
			XmlHelper.AppendAttribute(root, NameAttributeSymbols, "" + Symbols);
			XmlHelper.AppendAttribute(root, NameAttributeSize, "" + Size);
		}
		
		/// <summary>
		/// Fills only null strings; empty strings are kept and written as empty attributes.
		/// </summary>
		private void SetValuesIfNotExist()
		{
			if (FileName == null)
			{
				FileName = "Unknown";
			}
			if (TypeID == null)
			{
				TypeID = "Unknown";
			}
			if (Converter == null)
			{
				Converter = "Unknown";
			}
		}

		public XmlDocument ToXmlDocument()
		{
			var result = new XmlDocument();
			result.LoadXml("<" + NameElementRoot + "/>");
			FillXmlElement(result.DocumentElement);
			return result;
		}

		public string ToXmlString()
		{
			return this.ToXmlDocument().InnerXml;
		}

		/// <summary>
		/// Counts every character except CR and LF: "ab\r\ncd" gives 4. A null text throws.
		/// </summary>
		public static int GetCountSymbols(string text)
		{
			int result = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] != '\r' && text[i] != '\n')
				{
					result++;
				}
			}
			return result;
		}
	}
}
