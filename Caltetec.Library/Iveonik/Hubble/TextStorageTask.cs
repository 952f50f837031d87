/*
 * Turns one raw document into index records: StartProviderThread converts its bytes into text
 * entities with RecursiveConverter, and PostToDBData sends each entity to the index through
 * RunTask and ExecQuery. Entities of a processed extension are stored with their text, cut to ten
 * million characters; other entities with an extension are stored by metadata alone, and names
 * without a dot are left out. For containers each entity gets its own storage and display URI from
 * ContainerUriesComposer and its action is worked out again with GetTask. Conversion errors are
 * logged and end the task through TerminateTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrilor.Digest;
using Ralrilor.Common;

namespace Iveonik.Hubble
{
	public class TextStorageTask : BaseStorageTask
	{
		const int ExtractMaxSymbols = 10000000;

		private RecursiveConverter _converter;
		private Dictionary<string, string> _ext;
		private StorageSettings _settings;
		public TextStorageTask(RawDocument document, StorageTaskAction action, Dictionary<string, string> processedExt, StorageSettings settings)
		{
			_rawDocument = document;
			_ext = processedExt;
			_settings = settings;
			// The converter is made per task; GetTextFromStorage makes it again if it is null.
			InitializeConvertor();
			_action = action;
		}
		void InitializeConvertor()
		{
			_converter = new RecursiveConverter(TextProcessParams.OcrConverterSelectionParams.PreferVector, true);
			XPDFConverter.SetApplicationExeDirectory(IOSync.ExeDirectory);
		}
		/// <summary>
		/// Passes only the file name from the display URI to the converter; on any error it logs,
		/// terminates the task and returns null, which PostToDBData treats as nothing to send.
		/// </summary>
		private IList<TextEntity> GetTextFromStorage(byte[] data)
		{
			IList<TextEntity> listTextEntities = null;
			try
			{
				if (_converter == null)
				{
					_converter = new RecursiveConverter(TextProcessParams.OcrConverterSelectionParams.PreferVector, true);
					XPDFConverter.SetApplicationExeDirectory(IOSync.ExeDirectory);
				}
				try
				{
					string name = System.IO.Path.GetFileName(_rawDocument.MetaInformation.DisplayUri);
					listTextEntities = _converter.GetTextEntities(name, data);
				}
				catch (Exception ex)
				{
					LoggerBase.Instance.AddRecord(ex);
					TerminateTask();
				}
				return listTextEntities;
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord(ex);
				TerminateTask();
				return listTextEntities;
			}
		}

		

		private string GetTruncatedText(string text)
		{
			if (text.Length > ExtractMaxSymbols)
				return text.Substring(0, ExtractMaxSymbols);
			return text;
		}
	
		/// <summary>
		/// Сделать Аггрегатор и отправить в базу
		/// </summary>
		/// <param name="entities"></param>
		/// <param name="isContainer"></param>
		/// <param name="action"></param>
		private void PostToDBData(IList<TextEntity> entities, bool isContainer, StorageTaskAction action)
		{
			try
			{
				if (entities != null)
				{
					string tmpStorageURI = new string(_rawDocument.MetaInformation.StorageUri.ToCharArray());
					string tmpDisplayURI = new string(_rawDocument.MetaInformation.DisplayUri.ToCharArray());
					List<AbstractDocumentAgregator> addedDocuments = new List<AbstractDocumentAgregator>();
					int entitiesCount = entities.Count;
					string entityName = string.Empty;
					foreach (TextEntity entity in entities)
					{
						// Strips the :BODY: segment with its leading separator, so mail.eml\:BODY:
						// becomes mail.eml.
						if (entity.Name.Contains(System.IO.Path.DirectorySeparatorChar + ":BODY:"))
							entity.Name = entity.Name.Replace(System.IO.Path.DirectorySeparatorChar + ":BODY:", string.Empty);
						// Keeps the last path segment, so a.zip\docs\b.txt gives b.txt; with no
						// separator LastIndexOf is -1 and the whole name stays.
						entityName = entity.Name.Substring(entity.Name.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
	
						#region Проверка: если это не текстовый файл, то заапрувить по ссылке из MetaInformation (если контейнер)


						string pStorageURI = tmpStorageURI;
						string pDisplayURI = tmpDisplayURI;
						string pSize = _rawDocument.MetaInformation.Size;
						int dotIndex = entityName.LastIndexOf('.');
						if (dotIndex >= 0)
						{
							if (_ext.ContainsKey(entityName.Substring(dotIndex)))
							#endregion
							{
								// A processed type whose text is null or empty sends nothing.
								if (!string.IsNullOrEmpty(entity.Text))
								{
									#region Sending text
									try
									{
										string text = GetTruncatedText(entity.Text);
										// The composer rewrites entity.Name for containers;
										// entityName was read before and is not affected.
										var cuc = new ContainerUriesComposer(entity, pStorageURI, pDisplayURI, isContainer);
										if (isContainer)
										{
											// Inside a container the size and action come from the
											// entity: GetTask is asked about a copy of the
											// document's metadata carrying the entity's URIs and
											// size.
											pSize = entity.SourceInfo.Size.ToString();
											MetaInformation newMeta = new MetaInformation(_rawDocument.MetaInformation);
											newMeta.StorageUri = cuc.StorageUri;
											newMeta.DisplayUri = cuc.DisplayUri;
											newMeta.Size = pSize;
											action = GetTask(action, newMeta);
										}
										RunTask(action, text, cuc, pSize, true);						
									}
									catch (Exception ex)
									{
										if (!(ex is System.Threading.ThreadAbortException))
											LoggerBase.Instance.AddRecord(ex);
									}
									#endregion
								}
							}
							else
							{
								var cuc = new ContainerUriesComposer(entity, pStorageURI, pDisplayURI, isContainer);
								if (isContainer)
								{
									pSize = entity.SourceInfo.Size.ToString();
									MetaInformation newMeta = new MetaInformation(_rawDocument.MetaInformation);
									newMeta.StorageUri = cuc.StorageUri;
									newMeta.DisplayUri = cuc.DisplayUri;
									newMeta.Size = pSize;
									action = GetTask(action, newMeta);
								}
								// Entities of other types are indexed by metadata only, with empty
								// text.
								RunTask(action, string.Empty, cuc, pSize, false);						
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (!(ex is System.Threading.ThreadAbortException))
					LoggerBase.Instance.AddRecord(ex);
			}
		}

		private void RunTask(StorageTaskAction action, string text, ContainerUriesComposer cuc, string size, bool textFile)
		{
			// Skip raises TaskIndexExists and logs instead of indexing; any other action builds an
			// aggregator on the document's metadata with the entity's URIs and size, and ExecQuery
			// runs the action GetTask settles for it.
			if (action != StorageTaskAction.Skip)
			{
				DocumentAgregator agregator;
				if (textFile)
					agregator = new DocumentAgregator(text, _rawDocument.MetaInformation);
				else
					agregator = new DocumentAgregator(_rawDocument.MetaInformation);
				agregator.MetaInformation.StorageUri = cuc.StorageUri;
				agregator.MetaInformation.DisplayUri = cuc.DisplayUri;
				agregator.MetaInformation.Size = size;

				ExecQuery(agregator, GetTask(action, agregator.MetaInformation));
			}
			else
			{
				OnTaskIndexExists(this, EventArgs.Empty);
				LoggerBase.Instance.AddRecord(string.Format("No nessesary to index object \"{0}\" because it is already indexed", cuc.DisplayUri));
			}
		}

		protected override void StartProviderThread()
		{
			try
			{
				bool ret = true;
				if (ret)
				{
					string uri = _rawDocument.MetaInformation.DisplayUri;
					byte[] data = _rawDocument.Data;
					bool isContainer = Formats.IsContainer(uri, data);
					PostToDBData(GetTextFromStorage(data), isContainer, _action);
				}
				SuccessfulFinished();
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord(_rawDocument.MetaInformation.DisplayUri, ex);
				TerminateTask();
			}
		}

		internal class ContainerUriesComposer
		{
			public readonly string StorageUri;
			public readonly string DisplayUri;
			/// <summary>
			/// For containers it drops the first segment of entity.Name and appends the rest:
			/// storage URI S, display URI D and entity a.zip\docs\b.txt give S?docs\b.txt and
			/// D\docs\b.txt; a name with no separator gives S? and leaves D. Otherwise both URIs
			/// pass through.
			/// </summary>
			public ContainerUriesComposer(TextEntity entity, string tmpStorageUri, string tmpDisplayUri, bool isContainer)
			{
				StorageUri = tmpStorageUri;
				DisplayUri = tmpDisplayUri;
				if (isContainer)
				{
					if (entity.Name.Contains(System.IO.Path.DirectorySeparatorChar))
						entity.Name = entity.Name.Substring(entity.Name.IndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
					else
						entity.Name = string.Empty;
					StorageUri = string.Format("{0}?{1}", tmpStorageUri, entity.Name);
					if (!string.IsNullOrEmpty(entity.Name))
						DisplayUri = string.Format("{0}\\{1}", tmpDisplayUri, entity.Name);
				}
			}
		}
	}
}
