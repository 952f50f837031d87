namespace Iveonik.Hubble
{
	using Ralrilor.Common;
	using Ralrilor.Digest;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using IOSync = Ralrilor.Common.IOSync;

	/// <summary>
	/// Класс,обеспечивающий выделение дайджеста из входного текста
	/// в локальном режиме через <see cref="T:Ralrilor.Digest.SingleProcessor"/>
	/// </summary>
	public class DocumentAgregator : AbstractDocumentAgregator
	{
		/// <summary>
		/// Number of digest sentences that MakeDigest requests from the processor.
		/// </summary>
		private const int digestSentences = 5;
		/// <summary>
		/// Number of keywords that MakeDigest requests; the text constructor later tops the keyword
		/// list up to the result's KeywordsNumber.
		/// </summary>
		private const int keywordsCount = 10;

		/// <summary>
		/// Static, so it is shared by every instance: the first text-based constructor builds the
		/// Morph folder path and passes it to DigestProcessor, and later instances skip that step.
		/// </summary>
		private static string _path;
		public override CultureInfo Culture
		{
			get
			{
				return this._culture;
			}
		}

		/// <summary>
		/// Splits DisplayUri on the platform separator and drops the first and last segments and
		/// any empty ones. On Windows, "C:\docs\reports\q.txt" gives "docs" and "reports".
		/// </summary>
		private IEnumerable<string> GetEntitiesFromFileName(MetaInformation info)
		{
			List<string> result = new List<string>();

			string displayURI = info.DisplayUri;
			string[] dirPath = displayURI.Split(Path.DirectorySeparatorChar);

			for (int i = 1; i < dirPath.Length - 1; i++)
			{
				if (!string.IsNullOrEmpty(dirPath[i]))
					result.Add(dirPath[i]);
			}
			return result;
		}

		private Entity CreateEntity(Document owner, string key, string text, double weight)
		{
			Entity result = new Entity( EntityType.Keyword,
				 owner, key, text );
			result.Weight = weight;
			return result;
		}

		/// <summary>
		/// Turns each folder name from the display URI into a keyword entity keyed "1", "2", and so
		/// on. Weights rise linearly to 1.0, so two folders get 0.5 and 1.0.
		/// </summary>
		private Document CreateDocument(MetaInformation metaInformation)
		{
			Document result = new Document();
			result.Name = metaInformation.DisplayUri;

			int count = 0;
			List<string> entities = new List<string>();
			entities.AddRange(this.GetEntitiesFromFileName(metaInformation));

			double forOneEnt = 0.5;

			if (entities.Count > 0)
				 forOneEnt = 1.0 / entities.Count;

			foreach (string entity in entities)
			{
				count++;
				result.Entities.Add(count.ToString(),
					 this.CreateEntity(result, count.ToString(), entity, count * forOneEnt));
			}

			return result;
		}

		private TextProcessingResult CreateVirtualResult(MetaInformation info)
		{
			TextProcessingResult result = new TextProcessingResult();
			result.Documents.Add(this.CreateDocument(info));
			result.Files.Add(info.DisplayUri);
			// Marks the placeholder result as a digest-and-keywords request, the same flags
			// MakeDigest uses.
			result.QueryParams = new TextProcessParams(Requisitions.Digest | Requisitions.KeywordsOnly);

			return result;
		}

		public DocumentAgregator(MetaInformation information)
		{
			this.InitializeForBasicFiles(information);
		}

		private void InitializeForBasicFiles(MetaInformation information)
		{
			this._document = this.CreateVirtualResult(information);
			this._metaInformation = information;
		}

		/// <summary>
		/// Builds the placeholder result from the folder names, then adds each given keyword at a
		/// flat weight of 0.5 under a new Guid key.
		/// </summary>
		public DocumentAgregator(MetaInformation information, IEnumerable<string> keywords, string text)
		{
			this.InitializeForBasicFiles(information);

			double weight = 0.5;

			foreach (string str in keywords)
			{
				this._document.Documents[0].Entities.Add(Guid.NewGuid().ToString(),
					this.CreateEntity(this._document.Documents[0], Guid.NewGuid().ToString(), str, weight));
			}

			// Appends the text on its own line after whatever _sourceText already holds.
			StringBuilder builder = new StringBuilder(this._sourceText);
			builder.AppendLine(text);
			this._sourceText = builder.ToString();
		}

		/// <summary>
		/// The order matters: MakeDigest creates _document and sets the culture, ClassificateText
		/// fills the categories, and only then can the keyword count be checked.
		/// </summary>
		public DocumentAgregator(string text, MetaInformation information)
		{
			if (_path == null)
			{
				_path = Path.Combine(IOSync.ExeDirectory, "Morph");
				Ralrilor.Digest.DigestProcessor.SetPathToMorph(_path);
			}

			this._metaInformation = information;
			this._sourceText = text;
			this.MakeDigest(text);
			this.ClassificateText(text);

			// If processing found fewer keywords than requested, folder names fill the gap. For
			// example, 7 found against 10 requested adds up to 3.
			if (this._document.Documents.Count > 0 && this._document.Documents[0].Entities.Count < this._document.QueryParams.KeywordsNumber)
			{
				this.AddAdditionalKeywords(this._document.QueryParams.KeywordsNumber - this._document.Documents[0].Entities.Count);
			}
		}

		/// <summary>
		/// Weights are spread over all folder names, not over count. With 5 folders and count 2,
		/// the added weights are 0.2 and 0.4. The loop stops early once count entries have been
		/// added.
		/// </summary>
		private void AddAdditionalKeywords(int count)
		{
			int counter = 0;

			List<string> entities = new List<string>();
			entities.AddRange(this.GetEntitiesFromFileName(this._metaInformation));

			double forOneEnt = 0.5;

			if (entities.Count > 0)
				 forOneEnt = 1.0 / entities.Count;

			foreach (string entity in entities)
			{
				counter++;
				string key = Guid.NewGuid().ToString();
				this._document.Documents[0].Entities.Add(key,
					 this.CreateEntity(this._document.Documents[0], key, entity, counter * forOneEnt));
				if (counter >= count)
					 break;
			}
		}

		/// <summary>
		/// Wraps an already processed result; no digest or classification runs here.
		/// </summary>
		public DocumentAgregator(TextProcessingResult document,
			 List<string> categories, CultureInfo culture, MetaInformation information, float score)
		{
			this._document = document;
			this._categories = categories;
			this._metaInformation = information;
			this._culture = culture;
			this._score = score;
		}

		private void MakeDigest(string text)
		{
			try
			{
				List<TextSegment> textSegments = new List<TextSegment>();
				textSegments.Add(new PlaneTextSegment(string.Empty, text));

				SingleProcessor singleProcessor = new SingleProcessor(string.Empty);

				TextProcessParams textParams = new TextProcessParams();
				textParams.DigestSize = DocumentAgregator.digestSentences;
				textParams.KeywordsNumber = DocumentAgregator.keywordsCount;
				textParams.Requisitions = Requisitions.Digest | Requisitions.KeywordsOnly;
				this._document = singleProcessor.ProcessText(string.Empty, textSegments, textParams);
				// The culture changes only when at least one document came back; otherwise it
				// keeps its previous value.
				if (this._document.Documents.Count > 0)
				{
					this._culture = this._document.Documents[0].MostPopularLanguage;
				}
			}
			catch (Exception ex)
			{
				// The failure is logged under the method name and then passed to the caller.
				LoggerBase.Instance.AddRecord("MakeDigest", ex);
				throw ex;
			}
		}

		private void ClassificateText(string text)
		{
			try
			{
				Ralrilor.Classifier.ISingleProcessedData result = Ralrilor.Classifier.ClassifierLoader.Classifier.Classificate(text);
				bool wasCaptured = false;
				// Every detected category is recorded.
				foreach (Ralrilor.Classifier.IWeightedCategory cat in result.WeightedCategories)
				{
					if (cat.IsDetected)
					{
						FillCategoriesList(cat.Category.GetCaption(), cat.Category);
						wasCaptured = true;
					}
				}

				// If none was detected, the first category after sorting with
				// WeightedCategoryComparerDes is recorded instead, so a non-empty classification
				// always adds at least one category.
				if (!wasCaptured && result.WeightedCategories.Count > 0)
				{

					var weightedCategories = new List<Ralrilor.Classifier.IWeightedCategory>(result.WeightedCategories);
					weightedCategories.Sort(new Ralrilor.Classifier.WeightedCategoryComparerDes());
					Ralrilor.Classifier.ICategory cat = weightedCategories[0].Category;

					FillCategoriesList(cat.GetCaption(), cat);
				}
			}
			catch (Exception ex)
			{
				LoggerBase.Instance.AddRecord("ClassificateText", ex);
				throw ex;
			}

		}

		/// <summary>
		/// Walks up the owner chain, adding each parent caption before the name with a backslash.
		/// It stops at a category whose owner has no owner, so the root's caption is never
		/// included. For Root &gt; Science &gt; Physics the stored entry is "Science\Physics".
		/// </summary>
		private void FillCategoriesList(string FullName, Ralrilor.Classifier.ICategory category)
		{
			if (category.Owner != null && category.Owner.Owner != null)
			{
				FillCategoriesList(category.Owner.GetCaption() + "\\" + FullName, category.Owner);
				return;
			}
			this._categories.Add(FullName);
		}
	}
}
