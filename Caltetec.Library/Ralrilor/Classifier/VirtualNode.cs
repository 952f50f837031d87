using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace Ralrilor.Classifier
{
    /// <summary>
    /// Represents the topic node with many references, which is really defined in the other branch.
    /// </summary>
    [Serializable]
    public class VirtualNode : NamedNode, IVirtualCategory
    {
        public bool IsVirtual
        {
            get
            {
                return VirtualCategoryMethods.IsVirtual(this);
            }
        }

        private CategoryDictionary _references = new CategoryDictionary();

        /// <summary>
        /// Constructor.
        /// </summary>
        public VirtualNode()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Source virtual node.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="node"/> is null.</exception>
        public VirtualNode(ICategory node) : base(node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // References are copied only from a virtual source. A plain category gives an empty
            // reference set.
            if (node is IVirtualCategory)
            {
                IVirtualCategory virtualSource = (IVirtualCategory)node;
                _references = new CategoryDictionary(virtualSource.References);
            }
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="language">object CultureInfo Language of the category.</param>
        /// <param name="caption">string Caption for display.</param>
        public VirtualNode(CultureInfo language, string caption) : base(language, caption)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="language">object CultureInfo Language of the category.</param>
        /// <param name="caption">string Caption for display.</param>
        /// <param name="name">string Short name for machine recognition (defaults to caption; null by default; cannot be empty string "").</param>
        public VirtualNode(CultureInfo language, string caption, string name) : base(language, caption, name)
        {
        }

        /// <summary>
        /// Constructor loads all the data from a binary stream.
        /// </summary>
        /// <param name="stream">Stream from that the data will be loaded.</param>
        public VirtualNode(Stream stream) : base(stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // A count of 0 or less leaves the empty dictionary from the field initializer.
            int count = reader.ReadInt32();
            if (count > 0)
            {
                _references = new CategoryDictionary(count);
                for (int i = 0; i < count; i++)
                {
                    string refName = reader.ReadString();
                    // Loaded references carry only their name, with invariant culture and an empty
                    // caption. They identify their target by name rather than holding the full
                    // category.
                    _references.Add(new NamedNode(CultureInfo.InvariantCulture, String.Empty, refName));
                }
            }
        }

        /// <summary>
        /// References.
        /// </summary>
        public ICollection<ICategory> References
        {
            get { return _references; }
        }

        /// <summary>
        /// When overridden in child classes, creates a copy of the provided object according to the child type.
        /// </summary>
        /// <param name="child">Object to be copied.</param>
        protected override void AddChildAsCopy(ICategory child)
        {
            // Copied children are always VirtualNode, so references survive throughout a copied
            // subtree.
            AddChild(new VirtualNode(child));
        }

        /// <summary>
        /// When overridden in child classes, creates an object of the child class and loads it from
        /// the supplied stream. Classes that have their own constructor accepting a stream,
        /// should realize this method as following:
        /// AddChild(new ****(stream));
        /// </summary>
        /// <param name="stream">Stream from which the object is subsequently read.</param>
        protected override void AddChildAsCopy(Stream stream)
        {
            // Children read from a stream are VirtualNode too, which matches the layout written by
            // Save.
            AddChild(new VirtualNode(stream));
        }

        /// <summary>
        /// Saves all the category data to a binary stream.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> <paramref name="stream"/> is null.</exception>
        /// <param name="stream">Stream to which the data will be saved.</param>
        public override void Save(Stream stream)
        {
            base.Save(stream);
            BinaryWriter writer = new BinaryWriter(stream);
            // The layout is the count followed by one string per key. The stream constructor reads
            // each string back as a reference name, so the two must stay in step.
            writer.Write(_references.Count);
            foreach (string key in _references.Keys)
            {
                writer.Write(key);
            }
        }
    }
}
