using System;
using System.Collections.Generic;
using System.Xml;

namespace Ralrilor.Digest
{
	/// <summary>
	/// Содержит Ошибки и предупреждения. 
	/// </summary>
	public class BaseResponse
	{
		#region Private keys

		/// <summary>
		/// Название корневого элемента.
		/// </summary>
		private const string NameElementErrorList = "Errors";
		/// <summary>
		/// Каждый элемент хранит одну ошибку.
		/// </summary>
		private const string NameElementError = "Error";
		/// <summary>
		/// Название корневого элемента.
		/// </summary>
		private const string NameElementWarningList = "Warnings";
		/// <summary>
		/// Каждый элемент хранит одно предупреждение.
		/// </summary>
		private const string NameElementWarning = "Warning";
		/// <summary>
		/// Код ошибки/предупреждения
		/// </summary>
		private const string NameAttributeMessageCode = "Code";

		#endregion

		#region Члены

		/// <summary>
		/// Предупреждения. Только для чтения.
		/// </summary>
		public List<LogMessage> Warnings
		{
			get { return this.warnings; }
		}
		/// <summary>
		/// Ошибки. Только для чтения.
		/// </summary>
		public List<LogMessage> Errors
		{
			get { return this.errors; }
		}
		private List<LogMessage> warnings = new List<LogMessage>();
		private List<LogMessage> errors = new List<LogMessage>();
		#endregion

		#region Конструкторы

		public BaseResponse()
		{
		}

		/// <summary>
		/// With no resolver, external resources referenced by the XML are not fetched while
		/// loading.
		/// </summary>
		public BaseResponse(string xmlString)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			LoadFromXmlElement(doc.DocumentElement);
		}

		#endregion

		#region Методы

		/// <summary>
		/// Заполняет объект ошибками и предупреждениями из элемента 
		/// </summary>
		public void LoadFromXmlElement(XmlElement root)
		{
			// Loading replaces earlier messages instead of appending.
			errors.Clear();
			warnings.Clear();

			AddRangeErrorsAndWarnings(LoadMessages(root, NameElementErrorList, NameElementError),
				LoadMessages(root, NameElementWarningList, NameElementWarning));
		}

		public bool HaveErrors()
		{
			return errors.Count > 0;
		}

		public bool HaveWarnings()
		{
			return warnings.Count > 0;
		}

		/// <summary>
		/// Добавляет список ошибок и предупреждения в текущий объект.
		/// </summary>
		public void AddRangeErrorsAndWarnings(IEnumerable<LogMessage> errors, IEnumerable<LogMessage> warnings)
		{
			if(errors != null) {
				this.errors.AddRange(errors);
			}
			if(warnings != null) {
				this.warnings.AddRange(warnings);
			}
		}

		/// <summary>
		/// Заполняет переданный элемент XmlElement содержащий ошибки и предупреждения
		/// </summary>
		public virtual void FillXmlElement(XmlElement root)
		{
			// Both list elements are always written, even when empty; LoadMessages reads this
			// layout back.
			StoreMessages(root, NameElementErrorList, NameElementError, Errors);
			StoreMessages(root, NameElementWarningList, NameElementWarning, Warnings);
		}

		#endregion

		#region Private methods

		private void StoreMessages(XmlElement ownerElement, string listName, string elementName, List<LogMessage> messages)
		{
			XmlElement listElem = XmlHelper.AppendChild(ownerElement, listName);
			foreach(LogMessage message in messages) {
				XmlElement messageElem = XmlHelper.AppendChild(listElem, elementName, message.Text);
				XmlHelper.AppendAttribute(messageElem, NameAttributeMessageCode, message.Code.ToString());
			}
		}

		private List<LogMessage> LoadMessages(XmlElement ownerElement, string listName, string elementName)
		{
			List<LogMessage> items = new List<LogMessage>();

			// Takes the first direct child with that name; a missing list gives an empty result.
			XmlElement listElem = ownerElement[listName];
			if(listElem != null) {
				// GetElementsByTagName also matches elements nested deeper than one level.
				foreach(XmlElement messageElem in listElem.GetElementsByTagName(elementName)) {
					// A missing Code attribute gives code 0; a present but non-integer Code
					// throws.
					int code = 0;
					XmlAttribute codeAttr = messageElem.Attributes[NameAttributeMessageCode];
					if(codeAttr != null && !Int32.TryParse(codeAttr.Value, out code)) {
						throw new Exception("Invalide integer data :" + codeAttr.Value);
					}
					items.Add(new LogMessage(code, messageElem.InnerText));
				}
			}
			return items;
		}

		#endregion

	}
}
