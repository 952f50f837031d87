using System;
using System.Collections.Generic;
using System.IO;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// root of categories for PrTF-IDF classifier
	/// </summary>
	[Serializable]
	class PrTFIDFRootCategory : VirtualNode, ICollection<ICategory>
	{	
		#region Data

		/// <summary>
		/// IDF dictionary
		/// </summary>
		public Dictionary<int, double> LogIdf;

		/// <summary>
		/// text information to show in debugger
		/// </summary>
		[NonSerialized]
		public string Info;

		/// <summary>
		/// Tokens and words from texts assigned to this category
		/// </summary>
		public CategoryHarvester Harvester = new CategoryHarvester();
		#endregion
	
        #region Construction
        // ---------------------------------------------------
      
        public PrTFIDFRootCategory()	
		{}

        public PrTFIDFRootCategory(ICategory category)
            : base(category)
		{ }

		/// <summary>
		/// Add child as copy category with statistics to this category
		/// </summary>
		/// <param name="child"></param>
		protected override void AddChildAsCopy(ICategory child)
		{
            // Children of the root are always PrTFIDFCategory, never another root.
            AddChild(new PrTFIDFCategory(child));
		}
        #endregion

		// "debug information" in debugger
		public override string ToString()
		{
			return this.Info;
		}
		
		#region IStreamSerializable implementation
		public PrTFIDFRootCategory(Stream stream)
            : base(stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			int count = reader.ReadInt32();
			// LogIdf has no initializer, so it stays null for a zero count. Save writes 0 for
			// null, so an empty or null table always reloads as null and readers must check for
			// null.
			if(count > 0)
			{
				this.LogIdf = new Dictionary<int, double>(count);
				for(int i = 0; i < count; i++)
				{
					int key = reader.ReadInt32();
					double val = reader.ReadDouble();
					this.LogIdf.Add(key, val);
				}
			}
			// The root uses a CategoryHarvester, read after the LogIdf table exactly as Save
			// writes it.
			Harvester = new CategoryHarvester(stream);
		}
		
		/// <summary>
		/// Add child as category with vector and statistics readed from stream to this category
		/// </summary>
		/// <param name="stream"></param>
		protected override void AddChildAsCopy(Stream stream)
		{
            AddChild(new PrTFIDFCategory(stream));
		}

		public override void Save(Stream stream)
		{
			base.Save(stream);

			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(this.LogIdf == null ? 0 : this.LogIdf.Count);
			if(this.LogIdf != null)
			{
				foreach(KeyValuePair<int, double> pair in this.LogIdf)
				{
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
			}
			this.Harvester.Save(stream);
		}
		#endregion

		#region ICollection<ICategory> implementation

		/// <summary>
		/// This Add is only reachable through ICollection&lt;ICategory&gt;; it stores a
		/// PrTFIDFCategory copy.
		/// </summary>
		void ICollection<ICategory>.Add(ICategory category)
		{
            AddChild(new PrTFIDFCategory(category));
		}
		#endregion
	}
}
