using System;
using System.Collections.Generic;
using System.IO;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// A category for PrTF-IDF classification
	/// </summary>
	[Serializable]
	class PrTFIDFCategory : VirtualNode, IHarvester, ICollection<ICategory>
	{   
		#region Data

		/// <summary>
		/// Vector weights
		/// </summary>
		public Dictionary<int, double> Vector = new Dictionary<int, double>();
		/// <summary>
		/// Current probability into category
		/// </summary>
		public double Probability;

		/// <summary>
		/// text information to show in debugger
		/// </summary>
		[NonSerialized]
		public string Info;

		/// <summary>
		/// Tokens and words from texts assigned to this category
		/// </summary>
		public PositiveHarvester Harvester = new PositiveHarvester();

		#endregion
    
        #region Construction
        // -------------------------------------------------
        
        public PrTFIDFCategory()	
		{ }

        public PrTFIDFCategory(ICategory category)
            : base(category)
		{   }

		/// <summary>
		/// Add child as copy category with statistics to this category
		/// </summary>
		/// <param name="child"></param>
		protected override void AddChildAsCopy(ICategory child)
		{
            AddChild(new PrTFIDFCategory(child));
		}
        #endregion
  
        #region IHarvester implementation

        /// <summary>
        /// These members pass straight through to Harvester and are only reachable through
        /// IHarvester.
        /// </summary>
        void IHarvester.Clear()
		{
			Harvester.Clear();
		}

		int IHarvester.CountDocuments
		{
			get { return Harvester.CountDocuments;}
		}

		int IHarvester.Count
		{
			get { return Harvester.Count; }
		}
		
		int IHarvester.CountTokens
		{
			get { return Harvester.CountTokens; }
		}
  
		
		int IHarvester.GetCountOccur(int indexWord)
		{
			return Harvester.GetCountOccur(indexWord);
		}

		int IHarvester.GetCountDocuments(int indexWord)
		{
			return Harvester.GetCountDocuments(indexWord);
		}

		bool IHarvester.Remove(int indexWord)
		{
			return Harvester.Remove(indexWord);
		}

		bool IHarvester.ContainsKey(int indexWord)
		{
			return Harvester.ContainsKey(indexWord);
		}

		ICollection<int> IHarvester.Keys
		{
			get { return Harvester.Keys;}
		}
		#endregion
		
		// "debug information" in debugger
		public override string ToString()
		{
			// Info is neither saved nor loaded, so this returns null until Info is set.
			return this.Info;
		}
		
		#region IStreamSerializable implementation
		/// <summary>
		/// Reads in the same order Save writes: base node data, the vector count, each key as Int32
		/// and value as Double, then the harvester. Any change must be made in both places.
		/// </summary>
		public PrTFIDFCategory(Stream stream)
            : base(stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			int count = reader.ReadInt32();
			// With a count of zero or less, Vector keeps the empty dictionary from its field
			// initializer, so it is never null after loading.
			if (count > 0)
			{
				Vector = new Dictionary<int, double>(count);
				for (int i = 0; i < count; i++)
				{
					int key = reader.ReadInt32();
					double val = reader.ReadDouble();
					this.Vector.Add(key, val);
				}
			}
			// The harvester follows the vector in the same stream, so it must be read last.
			Harvester = new PositiveHarvester(stream);
		}
		
		/// <summary>
		/// Add child as category with vector and statistics readed from stream to this category
		/// </summary>
		/// <param name="stream"></param>
		protected override void AddChildAsCopy(Stream stream)
		{
            AddChild(new PrTFIDFCategory(stream));
		}

		/// <summary>
		/// Writes base data, then the vector count and pairs, then the harvester; the stream
		/// constructor expects exactly this order.
		/// </summary>
		public override void Save(Stream stream)
		{
			base.Save(stream);

			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(this.Vector.Count);
			foreach(KeyValuePair<int, double> pair in Vector)
			{
				writer.Write(pair.Key);
				writer.Write(pair.Value);
			}
			Harvester.Save(stream);
		}
		#endregion

		#region ICollection<ICategory> implementation

		public override void Add(ICategory category)
		{
            // The category is wrapped in a new PrTFIDFCategory rather than added as given.
            AddChild(new PrTFIDFCategory(category));
		}
		#endregion
    }
}
