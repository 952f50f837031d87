/*
 * Models an analysed text and its XML form. Fragment and its subclasses store only a start and
 * length into an owner's text, so their Text is cut from the owner on each read; TextContainer and
 * Document hold the actual string. Document keeps paragraphs, sentences and words as both nested
 * and flat lists, entities keyed by string, a digest, source info and message lists.
 * FillXmlElement writes the sections selected by Requisitions flags. The XML constructors call
 * LoadFromXmlDocument, which clears content, reads each optional section and binds every fragment
 * it reads to this document.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;
using System.Globalization;

namespace Ralrilor.Digest
{
	/// <summary>
	/// Not store text, fragment refer to Owner documet for text.
	/// </summary>
	public class Fragment : ITextSource
	{
		/// <summary>
		/// Internal so Document.ReadTextFragment can set owner, start and length on fragments built
		/// with the parameterless constructor.
		/// </summary>
		internal ITextSource owner = null;
		internal int start;
		internal int length;

		public ITextSource Owner
		{
			get { return this.owner; }
		}

		public int Start
		{
			get { return this.start; }
		}

		public int Length
		{
			get { return this.length; }
		}

		/// <summary>
		/// Cuts the text from the owner on every call, so it follows the owner's current Text; it
		/// throws if owner is unset or start plus length falls outside that text. Example: owner
		/// text "Hello world", start 6, length 5 gives "world".
		/// </summary>
		public override string ToString()
		{
			return this.owner.Text.Substring(this.start, this.length);
		}

		#region ITextSource Members

		public string Text
		{
			get
			{
				return ToString();
			}
		}

		/// <summary>
		/// Leaves owner null, so Text throws until owner, start and length are assigned.
		/// </summary>
		public Fragment()
			: base()
		{

		}

		public Fragment(ITextSource owner, int start, int length)
			: base()
		{
			this.owner = owner;
			this.start = start;
			this.length = length;
		}

		#endregion
	}

	public class Sentence : Fragment
	{
		private List<Word> words = new List<Word>();
		/// <summary>
		/// Stays at this default unless set; ReadSentence changes it only when a Lang attribute is
		/// present.
		/// </summary>
		private System.Globalization.CultureInfo language = InvariantCultureInfo.Instance;

		public Sentence()
			: base()
		{

		}

		public Sentence(ITextSource owner, int start, int length)
			: base(owner, start, length)
		{
		}

		public List<Word> Words
		{
			get { return this.words; }
		}

		/// <summary>
		/// MostPopularLanguage counts sentences by this value.
		/// </summary>
		public CultureInfo Language
		{
			get { return this.language; }
			set { this.language = value; }
		}
	}

	/// <summary>
	/// TextContainer store text. And used as part of digest.
	/// </summary>
	public class TextContainer : ITextSource
	{
		/// <summary>
		/// Starts with empty text rather than null, so Text and ToString return "" on a new
		/// container.
		/// </summary>
		public TextContainer()
			: this("")
		{
		}

		public TextContainer(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return this.text;
		}

		private string text = null;

		#region ITextSource Interface in TextContainer

		/// <summary>
		/// Setting Text changes what every fragment owned by this container returns, because
		/// fragments cut their text on each read rather than keeping a copy.
		/// </summary>
		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}

		#endregion
	}

	/// <summary>
	/// Owns the source text that all its fragments index into, plus the analysis results built over
	/// that text.
	/// </summary>
	public class Document : TextContainer, ITextSource
	{
		#region Xml identifiers

		private const string NameElementRoot = "Document";
		private const string NameAttributeSourceLengthInSymbols = "SourceLengthInSymbols";
		private const string NameAttributeName = "Name";

		private const string NameElementSource = "Source";

		private const string NameElementParagraphs = "Paragraphs";
		private const string NameElementParagraph = "P";
		private const string NameElementSentence = "S";
		private const string NameAttributeLanguage = "Lang";
		private const string NameElementWord = "W";
		private const string NameAttributeStartPosition = "S";
		private const string NameAttributeLength = "L";

		private const string NameElementEntities = "Entities";
		private const string NameElementEntity = "Entity";
		private const string NameAttributeType = "Type";

		private const string NameElementEntries = "Entries";
		private const string NameElementEntry = "Entry";
		private const string NameAttributeKey = "Key";
		private const string NameAttributeText = "Text";

		private const string NameElementDigest = "Digest";

		private const string NameElementErrors = "Errors";
		private const string NameElementWarnings = "Warnings";
		private const string NameElementError = "Error";
		private const string NameElementWarning = "Warning";
		private const string NameAttributeCode = "Code";

		#endregion

		#region Language detection

		/// <summary>
		/// Counts sentences per language and returns the most frequent language. Sentences whose
		/// CompareInfo is the invariant culture's are skipped. With no counted sentences the
		/// invariant culture is returned. Example: sentence languages ru, ru, en and invariant give
		/// ru with a count of 2.
		/// </summary>
		public CultureInfo MostPopularLanguage
		{
			get
			{
				Dictionary<CultureInfo, int> cultures = new Dictionary<CultureInfo, int>();
				foreach (Sentence sentence in this.Sentences)
				{
					CultureInfo language = sentence.Language;
					if (language.CompareInfo != CultureInfo.InvariantCulture.CompareInfo)
					{
						if (!cultures.ContainsKey(language))
						{
							cultures.Add(language, 1);
						}
						else
						{
							cultures[language] = cultures[language] + 1;
						}
					}
				}
				return MaxKeyCulture(cultures);
			}
		}

		/// <summary>
		/// Keeps the first pair with a strictly higher count, so on a tie the winner depends on the
		/// dictionary's enumeration order; an empty dictionary yields the invariant culture.
		/// </summary>
		private CultureInfo MaxKeyCulture(Dictionary<CultureInfo, int> cultures)
		{
			int maxValue = 0;
			CultureInfo maxCulture = CultureInfo.InvariantCulture;
			foreach (KeyValuePair<CultureInfo, int> pair in cultures)
			{
				if (pair.Value > maxValue)
				{
					maxValue = pair.Value;
					maxCulture = pair.Key;
				}
			}
			return maxCulture;
		}

		#endregion

		#region Paraghraphs and Sentences

		/// <summary>
		/// Paragraphs hold their sentences, while Sentences and Words repeat the same objects as
		/// flat lists in reading order; ReadStructure fills both views and Clear empties all three.
		/// </summary>
		private List<Paragraph> paragraphs = new List<Paragraph>();
		public List<Paragraph> Paragraphs
		{
			get { return this.paragraphs; }
		}

		private List<Sentence> sentences = new List<Sentence>();
		public List<Sentence> Sentences
		{
			get { return this.sentences; }
		}

		private List<Word> words = new List<Word>();
		public List<Word> Words
		{
			get { return this.words; }
		}

		#endregion

		#region Entities

		/// <summary>
		/// Keyed by Entity.Key; ReadEntities uses Dictionary.Add, so a repeated key in the XML
		/// throws ArgumentException.
		/// </summary>
		private Dictionary<string, Entity> entities = new Dictionary<string, Entity>();
		public Dictionary<string, Entity> Entities
		{
			get { return this.entities; }
		}

		/// <summary>
		/// Sorts by default.
		/// </summary>
		public List<Entity> GetEntities(EntityType filter)
		{
			return GetEntities(filter, true);
		}

		/// <summary>
		/// Filters entities by exact type. When sorting, keyword kinds are ordered by entry count
		/// descending and other kinds by text, ignoring case, with null text treated as empty.
		/// List.Sort is unstable, so entities with equal keys may come out in any order.
		/// </summary>
		public List<Entity> GetEntities(EntityType filter, bool sort)
		{
			List<Entity> result = new List<Entity>();
			foreach (Entity entity in this.entities.Values)
			{
				if (entity.EntityType == filter)
				{
					result.Add(entity);
				}
			}
			if (sort)
			{
				switch (filter)
				{
					case EntityType.Keyword:
					case EntityType.AdditionalKeyword:
						result.Sort(
							delegate(Entity e1, Entity e2)
							{
								// Arguments are swapped (e2 before e1) to sort descending: entry
								// counts 3 and 5 put the 5-entry entity first.
								return e2.Entries.Count.CompareTo(e1.Entries.Count);
							});
						break;
					default:
						result.Sort(
						delegate(Entity e1, Entity e2)
						{
							string e1text = "";
							string e2text = "";
							if (e1.Text != null) e1text = e1.Text;
							if (e2.Text != null) e2text = e2.Text;
							return String.Compare(e1text, e2text, true);
						});
						break;
				}
			}
			return result;
		}

		#endregion

		#region SourceInfo

		private SourceInfo sourceInfo = new SourceInfo();
		public SourceInfo SourceInfo
		{
			get { return this.sourceInfo; }
			set
			{
				// FillXmlElement always dereferences SourceInfo, so null is rejected here.
				if (value == null)
				{
					throw new ArgumentNullException("SourceInfo can not be null");
				}
				this.sourceInfo = value;
			}
		}

		#endregion

		#region Digest

		/// <summary>
		/// When loaded from XML, digest sentences are standalone TextContainer objects with their
		/// own text, not fragments of this document.
		/// </summary>
		private Digest digest = new Digest();
		public Digest Digest
		{
			get { return this.digest; }
		}

		#endregion

		#region Messages: Warnings and Errors

		private List<LogMessage> warnings = new List<LogMessage>();
		public List<LogMessage> Warnings
		{
			get { return this.warnings; }
		}

		private List<LogMessage> errors = new List<LogMessage>();
		public List<LogMessage> Errors
		{
			get { return this.errors; }
		}

		public bool HaveErrors()
		{
			return errors.Count > 0;
		}

		public bool HaveWarnings()
		{
			return warnings.Count > 0;
		}

		#endregion

		private string name = "";
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Public and writable, so changing it alters the default of the parameterless ToXmlString
		/// and ToXmlDocument for every Document; FillXmlElement(root) spells out the same flags
		/// instead of reading this field.
		/// </summary>
		public static Requisitions AllRequisitions = Requisitions.Source | Requisitions.Keywords | Requisitions.Digest | Requisitions.NamedEntities | Requisitions.Structure;

		#region Document to/from xml utilites

		/// <summary>
		/// Returns InnerXml of a document built from a bare root, so the string carries no XML
		/// declaration.
		/// </summary>
		public string ToXmlString()
		{
			return ToXmlString(AllRequisitions);
		}

		public string ToXmlString(Requisitions requisitions)
		{
			return ToXmlDocument(requisitions).InnerXml;
		}

		public XmlDocument ToXmlDocument()
		{
			return ToXmlDocument(AllRequisitions);
		}

		/// <summary>
		/// Starts from an empty Document root so the result can be read back by the XmlDocument
		/// constructor.
		/// </summary>
		public XmlDocument ToXmlDocument(Requisitions requisitions)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<" + NameElementRoot + "/>");
			FillXmlElement(doc.DocumentElement, requisitions);
			return doc;
		}

		public void FillXmlElement(XmlElement root)
		{
			FillXmlElement(root, Requisitions.Source | Requisitions.Keywords | Requisitions.Digest | Requisitions.NamedEntities | Requisitions.Structure);
		}

		/// <summary>
		/// Appends children in a fixed order: SourceInfo always, then Source, Paragraphs, Entities,
		/// Digest, and Errors and Warnings only when non-empty. Name is written only when it is not
		/// null or empty. Example: Source|Digest writes SourceInfo, Source and Digest children.
		/// </summary>
		public void FillXmlElement(XmlElement root, Requisitions requisitions)
		{
			if (!String.IsNullOrEmpty(Name))
			{
				XmlHelper.AppendAttribute(root, NameAttributeName, Name);
			}
			// SourceInfo.FillXmlElement replaces null FileName, TypeID and Converter with
			// "Unknown" on the stored object, so serializing changes this document's SourceInfo.
			SourceInfo.FillXmlElement(XmlHelper.AppendChild(root, SourceInfo.NameElementRoot));

			if ((requisitions & Requisitions.Source) != 0)
			{
				StoreSource(root);
			}

			if ((requisitions & Requisitions.Structure) != 0)
			{
				StoreStructure(root);
			}

			// Keywords and named entities share one Entities section; either flag writes every
			// entity, whatever its type.
			if ((requisitions & (Requisitions.Keywords | Requisitions.NamedEntities)) != 0)
			{
				StoreEntities(root);
			}

			if ((requisitions & Requisitions.Digest) != 0)
			{
				StoreDigest(root);
			}

			if (Errors.Count > 0)
			{
				StoreMessageList(XmlHelper.AppendChild(root, NameElementErrors), Errors, NameElementError);
			}

			if (Warnings.Count > 0)
			{
				StoreMessageList(XmlHelper.AppendChild(root, NameElementWarnings), Warnings, NameElementWarning);
			}
		}

		private void StoreSource(XmlElement root)
		{
			// The fragment S and L attributes written elsewhere index into this text, so Structure
			// and Entities only make sense alongside the same Source.
			XmlElement source = root.OwnerDocument.CreateElement(NameElementSource);
			source.InnerText = this.Text;
			root.AppendChild(source);
		}

		/// <summary>
		/// Nests P, S and W elements by walking Paragraphs, so only sentences and words reachable
		/// through a paragraph are written; the flat Sentences and Words lists are not serialized
		/// separately.
		/// </summary>
		private void StoreStructure(XmlElement root)
		{
			XmlElement paragraphsElem = root.OwnerDocument.CreateElement(NameElementParagraphs);
			foreach (var paragraph in Paragraphs)
			{
				var paragraphElem = root.OwnerDocument.CreateElement(NameElementParagraph);
				FillElementAttributesForFragment(paragraphElem, paragraph);
				foreach (var sentence in paragraph.Sentences)
				{
					var sentenceElem = root.OwnerDocument.CreateElement(NameElementSentence);
					FillElementAttributesForFragment(sentenceElem, sentence);
					var langAttr = root.OwnerDocument.CreateAttribute(NameAttributeLanguage);
					langAttr.Value = LanguagesUtilites.LanguageToXmlString(sentence.Language);
					sentenceElem.Attributes.Append(langAttr);
					foreach (var word in sentence.Words)
					{
						var wordElem = root.OwnerDocument.CreateElement(NameElementWord);
						FillElementAttributesForFragment(wordElem, word);
						sentenceElem.AppendChild(wordElem);
					}
					paragraphElem.AppendChild(sentenceElem);
				}
				paragraphsElem.AppendChild(paragraphElem);
			}
			root.AppendChild(paragraphsElem);
		}

		/// <summary>
		/// Invariant number format keeps the S and L attributes independent of culture, both when
		/// writing and when parsing them back.
		/// </summary>
		NumberFormatInfo invariantFormat = NumberFormatInfo.InvariantInfo;

		/// <summary>
		/// Writes S as the start and L as the length: a word at offset 6 with length 5 gets S="6"
		/// L="5".
		/// </summary>
		private void FillElementAttributesForFragment(XmlElement element, Fragment fragment)
		{
			XmlAttribute startAttr = element.OwnerDocument.CreateAttribute(NameAttributeStartPosition);
			startAttr.Value = fragment.Start.ToString(this.invariantFormat);
			XmlAttribute lengthAttr = element.OwnerDocument.CreateAttribute(NameAttributeLength);
			lengthAttr.Value = fragment.Length.ToString(this.invariantFormat);
			element.Attributes.Append(startAttr);
			element.Attributes.Append(lengthAttr);
		}

		/// <summary>
		/// Entities are written in dictionary enumeration order. Each entry becomes an Entry
		/// element with only S and L; on read its owner is set to the loading document.
		/// </summary>
		private void StoreEntities(XmlElement root)
		{
			XmlElement entitiesElem = root.OwnerDocument.CreateElement(NameElementEntities);
			foreach (Entity entity in this.Entities.Values)
			{
				XmlElement entityElem = root.OwnerDocument.CreateElement(NameElementEntity);
				XmlHelper.AppendAttribute(entityElem, NameAttributeKey, entity.Key);
				XmlHelper.AppendAttribute(entityElem, NameAttributeType, EntityTypeUtilites.ETToString(entity.EntityType));
				XmlHelper.AppendAttribute(entityElem, NameAttributeText, entity.Text);
				XmlElement entriesElem = root.OwnerDocument.CreateElement(NameElementEntries);
				foreach (Fragment entry in entity.Entries)
				{
					XmlElement entryElem = root.OwnerDocument.CreateElement(NameElementEntry);
					FillElementAttributesForFragment(entryElem, entry);
					entriesElem.AppendChild(entryElem);
				}
				entityElem.AppendChild(entriesElem);
				entitiesElem.AppendChild(entityElem);
			}
			root.AppendChild(entitiesElem);
		}

		/// <summary>
		/// Stores each digest sentence's text rather than its position, so loaded digest sentences
		/// no longer point into this document's text.
		/// </summary>
		private void StoreDigest(XmlElement root)
		{
			XmlElement digestElem = root.OwnerDocument.CreateElement(NameElementDigest);
			foreach (ITextSource textElem in this.Digest.Sentences)
			{
				XmlElement sentenceElem = root.OwnerDocument.CreateElement(NameElementSentence);
				sentenceElem.InnerText = textElem.ToString();
				digestElem.AppendChild(sentenceElem);
			}
			root.AppendChild(digestElem);
		}

		/// <summary>
		/// Each item becomes a child element holding the message text and a Code attribute; callers
		/// add the list element only when the list is non-empty.
		/// </summary>
		private void StoreMessageList(XmlElement root, List<LogMessage> items, string nameElementItem)
		{
			foreach (LogMessage message in items)
			{
				XmlElement messageElem = XmlHelper.AppendChild(root, nameElementItem, message.Text);
				XmlHelper.AppendAttribute(messageElem, NameAttributeCode, "" + message.Code);
			}
		}

		#endregion

		public Document()
			: base()
		{

		}

		/// <summary>
		/// The resolver is nulled before parsing so external resources such as DTDs are not
		/// fetched.
		/// </summary>
		public Document(string xmlString)
			: this()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			LoadFromXmlDocument(doc.DocumentElement);
		}

		public Document(XmlDocument xmlDocument)
			: this()
		{
			LoadFromXmlDocument(xmlDocument.DocumentElement);
		}

		public Document(XmlElement root)
			: this()
		{
			LoadFromXmlDocument(root);
		}

		/// <summary>
		/// Resets text, name, structure, entities and digest, but leaves SourceInfo, Errors and
		/// Warnings untouched.
		/// </summary>
		public void Clear()
		{
			this.entities.Clear();
			this.Paragraphs.Clear();
			this.Sentences.Clear();
			this.Words.Clear();

			this.digest.Sentences.Clear();
			this.name = "";
			this.Text = "";
		}

		#region Document from xml utilites

		/// <summary>
		/// Missing sections are skipped, so a bare Document root loads as empty. Fragments do not
		/// read Text while loading; they only take this document as owner, so positions are checked
		/// only when their text is read. Errors and warnings are appended to the existing lists.
		/// </summary>
		private void LoadFromXmlDocument(XmlElement root)
		{
			Clear();

			// Any other root name, such as SourceInfo, throws IOException.
			if (root.Name != Document.NameElementRoot)
			{
				throw new IOException("Root element must be " + Document.NameElementRoot);
			}

			XmlAttribute nameAttr = root.Attributes[NameAttributeName];
			if (nameAttr != null)
			{
				this.name = nameAttr.Value;
			}

			// The element is optional; without it the default SourceInfo, with its -1 counts, is
			// kept.
			XmlElement sourceInfoElem = root[SourceInfo.NameElementRoot];
			if (sourceInfoElem != null)
			{
				this.SourceInfo = new SourceInfo(sourceInfoElem);
			}

			ReadSource(root);

			ReadStructure(root);

			ReadEntities(root);

			ReadDigest(root);

			ReadMessagesList(root, NameElementErrors, this.Errors, NameElementError);
			ReadMessagesList(root, NameElementWarnings, this.Warnings, NameElementWarning);
		}

		/// <summary>
		/// Every child must carry the item name, checked by XmlHelper.CheckElementName. A missing
		/// Code gives 0, and an unparsable one throws IOException. The foreach casts each child
		/// node to XmlElement, so a comment node among the items throws InvalidCastException.
		/// </summary>
		private void ReadMessagesList(XmlElement root, string elementName, List<LogMessage> items, string nameElementItem)
		{
			XmlElement listElem = root[elementName];
			if (listElem != null)
			{
				foreach (XmlElement messageElem in listElem.ChildNodes)
				{
					XmlHelper.CheckElementName(messageElem, nameElementItem);
					int messageCode = 0;
					XmlAttribute codeAttr = messageElem.Attributes[NameAttributeCode];
					if (codeAttr != null)
					{
						if (!int.TryParse(codeAttr.Value, out messageCode))
						{
							throw new IOException("Code attribute for Item is not valid integer: \"" + codeAttr.Value + "\"");
						}
					}
					items.Add(new LogMessage(messageCode, messageElem.InnerText));
				}
			}
		}

		private void ReadSource(XmlElement root)
		{
			XmlElement sourceElem = root[NameElementSource];
			if (sourceElem != null)
			{
				this.Text = sourceElem.InnerText;
			}
		}

		/// <summary>
		/// Requires S and L attributes holding integers in invariant format, and throws IOException
		/// when either is missing or unparsable. No range check against Text is made, and owner is
		/// set to this document whatever it was before.
		/// </summary>
		private void ReadTextFragment(Fragment fragment, XmlElement element)
		{
			XmlAttribute startAttr = element.Attributes[NameAttributeStartPosition];
			XmlAttribute lenAttr = element.Attributes[NameAttributeLength];
			if (startAttr == null)
			{
				throw new IOException("Can't find attribute \"" + NameAttributeStartPosition + "\"");
			}
			if (lenAttr == null)
			{
				throw new IOException("Can't find attribute \"" + NameAttributeLength + "\"");
			}
			int start;
			if (!Int32.TryParse(startAttr.Value, System.Globalization.NumberStyles.Integer, this.invariantFormat, out start))
			{
				throw new IOException("Start position have invalid format - \"" + startAttr.Value + "\"");
			}
			int len;
			if (!Int32.TryParse(lenAttr.Value, System.Globalization.NumberStyles.Integer, this.invariantFormat, out len))
			{
				throw new IOException("Text fragment length have invalid format - \"" + lenAttr.Value + "\"");
			}
			fragment.start = start;
			fragment.length = len;
			fragment.owner = this;
		}

		/// <summary>
		/// Lang is optional; without it the sentence keeps its default language.
		/// </summary>
		private void ReadSentence(Sentence sentence, XmlElement element)
		{
			ReadTextFragment(sentence, element);
			XmlAttribute langAttr = element.Attributes[NameAttributeLanguage];
			if (langAttr != null)
			{
				sentence.Language = LanguagesUtilites.XmlStringToLanguage(langAttr.Value);
			}
		}

		/// <summary>
		/// Builds the nested and flat lists together. Each word goes into its sentence and into
		/// Words, and each sentence into its paragraph and into Sentences, so both views share
		/// objects. Child element names are checked at every level.
		/// </summary>
		private void ReadStructure(XmlElement root)
		{
			XmlElement paragraphsElem = root[NameElementParagraphs];
			if (paragraphsElem != null)
			{
				foreach (XmlElement paragraphElem in paragraphsElem.ChildNodes)
				{
					XmlHelper.CheckElementName(paragraphElem, NameElementParagraph);
					Paragraph paragraph = new Paragraph();
					ReadTextFragment(paragraph, paragraphElem);
					foreach (XmlElement sentenceElem in paragraphElem.ChildNodes)
					{
						XmlHelper.CheckElementName(sentenceElem, NameElementSentence);
						Sentence sentence = new Sentence();
						ReadSentence(sentence, sentenceElem);
						foreach (XmlElement wordElem in sentenceElem.ChildNodes)
						{
							XmlHelper.CheckElementName(wordElem, NameElementWord);
							Word word = new Word();
							ReadTextFragment(word, wordElem);
							sentence.Words.Add(word);
							this.Words.Add(word);
						}
						paragraph.Sentences.Add(sentence);
						this.Sentences.Add(sentence);
					}
					this.Paragraphs.Add(paragraph);
				}
			}
		}

		/// <summary>
		/// The Key, Type and Text attributes are required: a missing one makes Attributes[...]
		/// null, and reading .Value throws NullReferenceException. The Entries element is optional.
		/// </summary>
		private void ReadEntities(XmlElement root)
		{
			XmlElement entitiesElem = root[NameElementEntities];
			if (entitiesElem != null)
			{
				foreach (XmlElement entityElem in entitiesElem.ChildNodes)
				{
					XmlHelper.CheckElementName(entityElem, NameElementEntity);
					string key = entityElem.Attributes[NameAttributeKey].Value;
					EntityType type = EntityTypeUtilites.StringToET(entityElem.Attributes[NameAttributeType].Value);
					string text = entityElem.Attributes[NameAttributeText].Value;
					Entity entity = new Entity(type, this, key, text);
					this.Entities.Add(entity.Key, entity);
					XmlElement entriesElem = entityElem[NameElementEntries];
					if (entriesElem != null)
					{
						foreach (XmlElement entryElem in entriesElem.ChildNodes)
						{
							XmlHelper.CheckElementName(entryElem, NameElementEntry);
							Fragment fragment = new Fragment();
							ReadTextFragment(fragment, entryElem);
							entity.Entries.Add(fragment);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each S child becomes a TextContainer holding its inner text.
		/// </summary>
		private void ReadDigest(XmlElement root)
		{
			XmlElement digestElement = root[NameElementDigest];
			if (digestElement != null)
			{
				foreach (XmlElement sentenceElem in digestElement.ChildNodes)
				{
					XmlHelper.CheckElementName(sentenceElem, NameElementSentence);
					this.Digest.Sentences.Add(new TextContainer(sentenceElem.InnerText));
				}
			}
		}

		#endregion
	}
}
