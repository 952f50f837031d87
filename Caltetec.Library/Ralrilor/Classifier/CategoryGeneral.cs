using System;
using System.Collections.Generic;
using System.Text;

namespace Ralrilor.Classifier
{
	/// <summary>
	/// General functions to manipulate categories.
	/// </summary>
	public static class CategoryGeneral
	{
		/// <summary>
		/// Find the category by the path from the parent using language.
		/// </summary>
		/// <param name="root">The starting point in hierarchy to search from.</param>
		/// <param name="fullPath">Full path from parent.</param>
		/// <param name="separator">Separator of the path.</param>
		/// <returns>Category from the root or null otherwise.</returns>
		public static ICategory GetByPath(ICategory root, string fullPath, string separator)
		{
			// Captions are compared in the invariant culture.
			return GetByPath(root, fullPath, separator, System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Find the category by the path from the parent using language.
		/// </summary>
		/// <param name="root">The starting point in hierarchy to search from.</param>
		/// <param name="fullPath">Full path from parent.</param>
		/// <param name="separator">Separator of the path.</param>
		/// <param name="language">Language to get caption of a category.</param>
		/// <returns>Category from the root or null otherwise.</returns>
		public static ICategory GetByPath(ICategory root, string fullPath, string separator, System.Globalization.CultureInfo language)
		{
			if (root == null)
			{
				return null;
			}
			// The path is relative to root: its first segment is matched against root's children,
			// never root itself. Example: "A/B" with "/" finds child B of child A of root.
			ICategory node = null;
			ICategory parent = root;
			string path = fullPath;
			while (parent != null && node == null)
			{
				// Reached when the path ran out before a final segment, as with a trailing
				// separator: "A/" moves to A, then the empty rest returns null.
				if (string.IsNullOrEmpty(path))
				{
					return null;
				}
				int indexOfSeparator = -1;
				// A null or empty separator treats the whole path as one caption.
				if (!string.IsNullOrEmpty(separator))
				{
					indexOfSeparator = path.IndexOf(separator);
				}
				string strNodeName = (indexOfSeparator < 0) ? path : path.Substring(0, indexOfSeparator);
				// A separator at the very end leaves nothing to parse, so path becomes null.
				if ((indexOfSeparator >= 0) && (indexOfSeparator + separator.Length < path.Length))
				{
					path = path.Substring(indexOfSeparator + separator.Length);
				}
				else
				{
					path = null;
				}
				ICollection<ICategory> children = parent.Subcategories;
				// If no child matches this segment, parent stays null and the loop ends with null.
				parent = null;
				foreach (ICategory child in children)
				{
					// Only the first child with a matching caption is followed; siblings with the
					// same caption are never tried.
					if (child.GetCaption(language) == strNodeName)
					{
						// Only the last segment, with no separator after it, yields the result;
						// earlier segments just move one level down.
						if (indexOfSeparator < 0)
						{
							node = child;
							break;
						}
						else
						{
							parent = child;
							break;
						}
					}
				}
			}
			return node;

		}
		/// <summary>
		/// Find the root for the node in hierarchy.
		/// </summary>
		/// <param name="node">Node from hierarchy.</param>
		/// <returns>If successful the root otherwise nul.</returns>
		public static ICategory Root(ICategory node)
		{
			ICategory root = node;
			// Null gives null; a node without Owner is its own root.
			while (root != null && root.Owner != null)
			{
				root = root.Owner;
			}
			return root;
		}

		/// <summary>
		/// Returns weighted category from a container or null if not exists.
		/// </summary>
		/// <param name="key">Category to search.</param>
		/// <param name="container">Search space.</param>
		/// <returns>Found weighted category or null.</returns>
		public static IWeightedCategory Find(ICategory key, IEnumerable<IWeightedCategory> container)
		{
			if (key != null && container != null)
			{
				foreach (IWeightedCategory item in container)
				{
					// Matches by Name, not by reference, returning the first match and skipping
					// null items.
					if (item != null
						&& item.Category.Name == key.Name)
					{
						return item;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get all subordinated categories (recursively) from somewhere in hierarchy except root.
		/// </summary>
		/// <param name="root">Root of the hierarchy.</param>
		/// <returns>Dictionary of the all subordinated categories.</returns>
		public static CategoryDictionary Hierarchy(ICategory root)
		{
			CategoryDictionary categories = new CategoryDictionary();
			if (root != null)
			{
				// Each category is added before its own children, so every category comes after
				// its owner; MergeTrees relies on this order. The root is not included.
				categories.AddRange(root.Subcategories);
				foreach (ICategory category in root.Subcategories)
				{
					categories.AddRange(Hierarchy(category));
				}
			}
			return categories;
		}
		/// <summary>
		/// Returns all categories of the specific level from hierarchy. 
		/// </summary>
		/// <param name="level">Specific level (root is 0).</param>
		/// <param name="root">Root of the hierarchy.</param>
		/// <returns>List of the categories or empty list if the level is not found.</returns>
		public static List<ICategory> GetByLevel(int level, ICategory root)
		{
			List<ICategory> categories = new List<ICategory>();
			if (root != null)
			{
				// A negative level yields an empty list; level 0 yields root's children, level 1
				// their children, and so on.
				if (level >= 0)
				{
					if (level == 0)
					{
						categories.AddRange(root.Subcategories);
					}
					else
					{
						foreach (ICategory item in root.Subcategories)
						{
							List<ICategory> subCategories = GetByLevel(level - 1, item);
							if (subCategories != null && subCategories.Count > 0)
							{
								categories.AddRange(subCategories);
							}
						}
					}
				}
			}
			return categories;
		}
		/// <summary>
		/// Gets the full path of a category from the hierarchy using invariant culture.
		/// </summary>
		/// <param name="node">Node of hierarchy.</param>
		/// <param name="separator">Path separator.</param>
		/// <returns>full path of the node or null in case of wrong hierarchy. The parent (root) cannot be included.</returns>
		public static string GetFullPath(ICategory node, string separator)
		{
			return GetFullPath(node, separator, System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Gets the full path of a category from the hierarchy using the specific culture.
		/// </summary>
		/// <param name="node">Node of hierarchy.</param>
		/// <param name="separator">Path separator.</param>
		/// <param name="language">Language to get captions of the categories.</param>
		/// <returns>full path of the node or null in case of wrong hierarchy. The parent (root) cannot be included.</returns>
		public static string GetFullPath(ICategory node, string separator, System.Globalization.CultureInfo language)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (separator == null)
			{
				throw new ArgumentNullException("separator");
			}
			string fullpath = node.GetCaption(language);
			ICategory ancestor = node.Owner;
			// The loop stops at the ancestor with no Owner, so the top root's caption is left out.
			// Example: Root > A > B with "/" gives "A/B"; for the root itself only its own caption
			// is returned.
			while (ancestor != null && ancestor.Owner != null)
			{
				fullpath = ancestor.GetCaption(language) + separator + fullpath;
				ancestor = ancestor.Owner;
			}
			return fullpath;
		}

		/// <summary>
		/// Gets all text source belonged to a category and its subordinated categories in a hierarchy.
		/// </summary>
		/// <param name="category">Category to seach sources for.</param>
		/// <param name="textBase">Text base where sources are searched in.</param>
		/// <returns>List of all found sources or empty list if nothing found.</returns>
		public static ICollection<ITextSource> GetTextSourcesWithHierarchy(ICategory category, ITextsBase textBase)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}
			if (textBase == null)
			{
				throw new ArgumentNullException("textBase");
			}

			IList<ITextSource> sources = textBase.GetSources(category);

			// Sources are keyed by hash code, so the first source seen with a given hash code is
			// kept; the category's own sources come before its descendants'.
			Dictionary<int, ITextSource> docs = new Dictionary<int, ITextSource>(sources.Count);
			foreach (ITextSource source in sources)
			{
				int hashCode = source.GetHashCode();
				if (!docs.ContainsKey(hashCode))
				{
					docs.Add(hashCode, source);
				}
			}

			foreach (ICategory child in category.Subcategories)
			{
				foreach (ITextSource source in GetTextSourcesWithHierarchy(child, textBase))
				{
					int hashCode = source.GetHashCode();
					if (!docs.ContainsKey(hashCode))
					{
						docs.Add(hashCode, source);
					}
				}
			}
			return docs.Values;
		}
		/// <summary>
		/// Gets the level of the category in the hierarchy. Root is 0.
		/// </summary>
		/// <param name="category">Category to find the level of.</param>
		/// <returns>If the category is a root the result is 0.</returns>
		public static int GetLevel(ICategory category)
		{
			if (category == null)
			{
				throw new ArgumentNullException("category");
			}
			int level = 0;
			// Counts Owner links: root is 0, its children 1.
			ICategory parent = category.Owner;
			while (parent != null)
			{
				parent = parent.Owner;
				level++;
			}
			return level;
		}
		/// <summary>
		/// Gets all hierarchy subset with all ancestors for each subset item.
		/// </summary>
		/// <param name="set">Initial hierarchy where sublist is belonged to.</param>
		/// <param name="sublist">Part of set for what other part of the set will be extracted using ancestors.</param>
		/// <returns>hierarchy where all items belong to the sulist and their ancestors, except the root.</returns>
		public static CategoryDictionary GetSubSet(CategoryDictionary set, IEnumerable<ICategory> sublist)
		{
			if (set == null)
			{
				throw new ArgumentNullException("set");
			}
			if (sublist == null)
			{
				throw new ArgumentNullException("sublist");
			}
			// Results are the instances held by set, not the items of sublist.
			CategoryDictionary result = new CategoryDictionary(set.Count);
			foreach (ICategory item in sublist)
			{
				ICategory cat = item;
				// Climbs through the owners and stops at the first one missing from set; a set
				// built by Hierarchy never holds the root, so the root is not added.
				while (cat != null)
				{
					ICategory node = set[cat];
					if (node == null)
					{
						break;
					}
					result.Add(node);
					cat = cat.Owner;
				}
			}
			return result;
		}
		/// <summary>
		/// Gets the lowest nodes from set for the sublist.
		/// </summary>
		/// <param name="set">Initial hierarchy where sublist is belonged to.</param>
		/// <param name="sublist">Part of set for what other part of the set will be extracted using ancestors.</param>
		/// <returns>the lowest nodes from set for the sublist.</returns>
		public static CategoryDictionary GetEndPoints(CategoryDictionary set, IEnumerable<ICategory> sublist)
		{
			if (set == null)
			{
				throw new ArgumentNullException("set");
			}
			if (sublist == null)
			{
				throw new ArgumentNullException("sublist");
			}
			CategoryDictionary result = new CategoryDictionary(set.Count);
			foreach (ICategory item in sublist)
			{
				// Adding a node removes its ancestors already in the result, so only the deepest
				// listed categories remain. Removal looks only upward from the node being added,
				// so an ancestor that comes after its descendant in sublist stays.
				ICategory node = set[item];
				if (node != null)
				{
					result.Add(node);
					ICategory ancestor = node.Owner;
					while (ancestor != null)
					{
						result.Remove(ancestor);
						ancestor = ancestor.Owner;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Checks if a category could be a parent for another node in hierarchy or the category is included in its hierarchy as a child.
		/// </summary>
		/// <param name="node">A category to be parent.</param>
		/// <param name="childCandidate">A category to check if it is an ancestor of <paramref name="node"/>.</param>
		/// <returns>True if <paramref name="node"/> could be a parent of <paramref name="childCandidate"/>.</returns>
		public static bool CouldBeParentFor(ICategory node, ICategory childCandidate)
		{
			// Refuses the node itself and any candidate that is already an ancestor of node,
			// compared by Name, so no cycle can form. Example: for Root > A > B,
			// CouldBeParentFor(B, A) is false and CouldBeParentFor(A, B) is true.
			if (childCandidate == null || node == null || node.Name == childCandidate.Name)
			{
				return false;
			}
			// Reaching the root without meeting the candidate means it is not an ancestor.
			if (node.Owner == null)
			{
				return true;
			}
			if (node.Owner.Name == childCandidate.Name)
			{
				return false;
			}
			return CouldBeParentFor(node.Owner, childCandidate);
		}
		/// <summary>
		/// Merges 2 trees of categories in one tree.
		/// </summary>
		/// <param name="categoryTree1">First tree.</param>
		/// <param name="categoryTree2">Second tree.</param>
		/// <param name="result">Merged tree or null if the original trees are incompartible.</param>
		/// <returns>True if merged successfully otherwise false in case of incompatibility of the initial trees.</returns>
		public static bool MergeTrees(ICategories categoryTree1, ICategories categoryTree2, out ICategories result)
		{
			if (categoryTree1 == null && categoryTree2 == null)
			{
				result = null;
				return false;
			}
			if (categoryTree1 == null)
			{
				// With one tree missing, the result is a deep copy of the other tree's root.
				result = new NamedTree(new NamedNode(categoryTree2.Root));
				return true;
			}
			if (categoryTree2 == null)
			{
				result = new NamedTree(new NamedNode(categoryTree1.Root));
				return true;
			}
			CategoryDictionary hierarchy1 = new CategoryDictionary();
			CategoryDictionary hierarchy2 = new CategoryDictionary();
			result = null;
			if (categoryTree1.Root.Name == categoryTree2.Root.Name)
			{
				result = new NamedTree(new NamedNode(categoryTree1.Root));
				// The result root is added too, so top-level categories of the second tree can
				// find their owner by name.
				hierarchy1 = Hierarchy(result.Root);
				hierarchy1.Add(result.Root);
				hierarchy2 = Hierarchy(categoryTree2.Root);
				// hierarchy2 lists every owner before its children, so each category's owner is
				// already in hierarchy1 when the category is reached.
				foreach (ICategory category in hierarchy2)
				{
					ICategory found = hierarchy1[category.Name];
					if (found != null)
					{
						// A category present in both trees must have the same owner name;
						// otherwise the trees conflict.
						if (found.Owner.Name == category.Owner.Name)
						{
							continue;
						}
						else
						{
							// After the roots matched, result keeps the partly merged tree even
							// though false is returned.
							return false;
						}
					}
					ICategory owner = hierarchy1[category.Owner.Name];
					if (owner == null)
					{
						return false;
					}
					// Copied without children; they are added as the loop reaches them.
					NamedNode copy = new NamedNode(category, false);
					owner.Subcategories.Add(copy);
					hierarchy1.Add(copy);
				}
				return true;
			}
			// Root names differ, so result stays null.
			return false;
		}
	}
	/// <summary>
	/// Class for any node in a hierarchical structure.
	/// </summary>
	[Serializable]
	public class NamedNode : ICategory, ICollection<ICategory>, IStreamSerializable
	{
		/// <summary>
		/// Parent of this node.
		/// </summary>
		protected NamedNode _parent;
		/// <summary>
		/// Gets id of this node.
		/// </summary>
		public Guid Id { get { return _id; } }
		/// <summary>
		/// Collection of the child nodes in this node.
		/// </summary>
		public ICollection<ICategory> Children { get { return this; } }
		/// <summary>
		/// Gets the parent of this node or null if it is a root.
		/// </summary>
		public NamedNode Parent { get { return _parent; } }

		/// <summary>
		/// Captions of this node for some cultures.
		/// </summary>
		protected Dictionary<System.Globalization.CultureInfo, string> _caption = new Dictionary<System.Globalization.CultureInfo, string>();
		/// <summary>
		/// Node id.
		/// </summary>
		protected Guid _id = Guid.NewGuid();
		/// <summary>
		/// Children of this node
		/// </summary>
		protected CategoryDictionary _children = new CategoryDictionary();

		/// <summary>
		/// Default constructor.
		/// </summary>
		public NamedNode()
		{
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="language">Language of a caption.</param>
		/// <param name="caption">First caption.</param>
		public NamedNode(System.Globalization.CultureInfo language, string caption)
		{
			SetCaption(language, caption);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="language">Language of a caption.</param>
		/// <param name="caption">First caption.</param>
		/// <param name="name">Value to compute node id.</param>
		public NamedNode(System.Globalization.CultureInfo language, string caption, string name)
		{
			SetCaption(language, caption);
			// name must be a GUID string, or the Guid constructor throws; Name then returns this
			// id as a string.
			_id = new Guid(name);
		}
		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="node">Node to be copied.</param>
		public NamedNode(ICategory node): this(node, true){}
		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="node">Node to be copied.</param>
		/// <param name="copyChildren">Flag to copy children or not to.</param>
		public NamedNode(ICategory node, bool copyChildren)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// The copy reuses the source id, so it has the same Name and Equals the source.
			_id = new Guid(node.Name);
			ICollection<System.Globalization.CultureInfo> cultures = node.CaptionLanguages;
			foreach (System.Globalization.CultureInfo culture in cultures)
			{
				SetCaption(culture, node.GetCaption(culture));
			}
			// Children are copied recursively through the virtual AddChildAsCopy, so a subclass
			// picks their type; this runs before the body of any derived constructor.
			if (copyChildren)
			{
				foreach (ICategory child in node.Subcategories)
				{
					AddChildAsCopy(child);
				}
			}
		}

		/// <summary>
		/// Creates a copy of a child node and adds it as a child.
		/// </summary>
		/// <param name="child">Child node to be added as copy.</param>
		protected virtual void AddChildAsCopy(ICategory child)
		{
			Add(new NamedNode(child));
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object</param>
		/// <returns>true if two nodes have the same name or false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ICategory))
			{
				return false;
			}
			// Equality goes by Name only, so any ICategory with the same name is equal;
			// GetHashCode uses _id, from which Name is built, so equal NamedNodes hash alike.
			return Name == (obj as ICategory).Name;
		}
		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>hash code of the node.</returns>
		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string with the type, the name and all cultures and captions of the node, one per line.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Type:\t{0}\n", GetType().ToString());
			sb.AppendFormat("Name:\t{0}\n", Name);
			int i = 0;
			foreach (System.Globalization.CultureInfo language in _caption.Keys)
			{
				sb.AppendFormat("Culture[" + i.ToString() + "]:\t{0}\n", language.Name);
				sb.AppendFormat("Caption[" + i.ToString() + "]:\t{0}\n", _caption[language]);
				i++;
			}

			return sb.ToString();
		}
		#region ICategory Members

		/// <summary>
		/// Gets parent node if it is not root or null otherwise.
		/// </summary>
		public ICategory Owner
		{
			get
			{
				return Parent;
			}
		}

		/// <summary>
		/// Gets all child nodes.
		/// </summary>
		public ICollection<ICategory> Subcategories
		{
			get
			{
				return this;
			}
		}
		/// <summary>
		/// Gets name of the node.
		/// </summary>
		public string Name
		{
			get
			{
				return Id.ToString();
			}
		}

		/// <summary>
		/// Gets a caption of the node for invariant culture.
		/// </summary>
		/// <returns>caption of the node.</returns>
		public string GetCaption()
		{
			return GetCaption(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets caption of the node for the specific culture.
		/// </summary>
		/// <param name="language">Language of the required culture.</param>
		/// <returns>Caption for the required culture or the invariant culture caption if it is not set.</returns>
		public string GetCaption(System.Globalization.CultureInfo language)
		{
			return GetCaption(language, true);
		}
		/// <summary>
		/// Gets caption of the node for the specific culture.
		/// </summary>
		/// <param name="language">Language of the required culture.</param>
		/// <param name="useDefaultIfAbsent">Flag to use default caption if there is not one for the required culture.</param>
		/// <returns>caption of the node: specific for tha required culture or default invariant culture.</returns>
		public string GetCaption(System.Globalization.CultureInfo language, bool useDefaultIfAbsent)
		{
			string caption = null;
			if (!_caption.TryGetValue(language, out caption))
			{
				if (useDefaultIfAbsent)
				{
					// Falls back to the invariant caption; null when neither is set.
					_caption.TryGetValue(System.Globalization.CultureInfo.InvariantCulture, out caption);
				}
			}
			return caption;
		}

		/// <summary>
		/// Gets all cultures from caption list.
		/// </summary>
		public ICollection<System.Globalization.CultureInfo> CaptionLanguages { get { return _caption.Keys; } }

		/// <summary>
		/// Adds child to the node.
		/// </summary>
		/// <param name="item">Child to add.</param>
		public virtual void Add(ICategory item)
		{
			// Children must be NamedNode because AddChild sets their _parent.
			if (!(item is NamedNode))
			{
				throw new ArgumentException("Argument must be of NamedNode type to be added.", "item");
			}
			AddChild((NamedNode)item);
		}
		/// <summary>
		/// Clears collection of all child nodes.
		/// </summary>
		public virtual void Clear()
		{
			_children.Clear();
		}
		/// <summary>
		/// Determines whether an element is in the children of the node.
		/// </summary>
		/// <param name="item">The item to search for.</param>
		/// <returns>true if the item was found; otherwise, false.</returns>
		public virtual bool Contains(ICategory item)
		{
			return _children.Contains(item);
		}
		/// <summary>
		/// Copies the children to an array, starting at a particular index.
		/// </summary>
		/// <param name="array">The one-dimensional Array that is the destination of the elements copied from children.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public virtual void CopyTo(ICategory[] array, int arrayIndex)
		{
			_children.CopyTo(array, arrayIndex);
		}
		/// <summary>
		/// Gets the count of children of the node.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return _children.Count;
			}
		}
		/// <summary>
		/// Returns false.
		/// </summary>
		bool ICollection<ICategory>.IsReadOnly
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Removes an element from the children of the node.
		/// </summary>
		/// <param name="item">The object to remove from the children.</param>
		/// <returns>true if item was successfully removed from the children otherwise; othetwise false.</returns>
		public virtual bool Remove(ICategory item)
		{
			// Works on the instance stored in _children, found through item.
			ICategory category = _children[item];
			NamedNode node = category as NamedNode;
			if (node == null)
			{
				return false;
			}
			// The parent link is cleared only if it still points at this node.
			if (node._parent != null && node._parent.Name == this.Name)
			{
				node._parent = null;
			}
			return _children.Remove(category);
		}
		#endregion // ICategory Members

		#region IEnumerable<ICategory> Members
		/// <summary>
		/// Gets collection enumerator of children of the node.
		/// </summary>
		/// <returns>Collection enumerator of the children.</returns>
		IEnumerator<ICategory> IEnumerable<ICategory>.GetEnumerator()
		{
			return _children.GetEnumerator();
		}

		#endregion //IEnumerable<ICategory> Members

		#region IEnumerable Members

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _children.GetEnumerator();
		}
		#endregion //IEnumerable Members
		/// <summary>
		/// Sets a caption in a specific language. If exists will be rewritten. In the other case appended.
		/// </summary>
		/// <param name="language">Language of a caption.</param>
		/// <param name="caption">Caption to set or modify.</param>
		public void SetCaption(System.Globalization.CultureInfo language, string caption)
		{
			if (_caption.ContainsKey(language))
			{
				_caption[language] = caption;
			}
			else
			{
				_caption.Add(language, caption);
			}
		}
		/// <summary>
		/// Adds a child node with setting this node to it as a parent.
		/// </summary>
		/// <param name="item">Child node.</param>
		public virtual void AddChild(NamedNode item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			// An item already among the children is ignored. A previous parent's children are not
			// changed; only _parent is overwritten.
			if (!this.Contains(item))
			{
				if (item != null && CategoryGeneral.CouldBeParentFor(this, item) )
				{
					item._parent = this;
					_children.Add(item);
				}
				else
				{
					// Thrown when item is this node or one of its ancestors.
					throw new CouldNotBeChildException("node");
				}
			}
		}
		/// <summary>
		/// Removes a parent of the node.
		/// </summary>
		/// <param name="parent">Parent of the node.</param>
		/// <returns>True if parent of the node  was parent and succesfully removed, false otherwise.</returns>
		public bool RemoveParent(ICategory parent)
		{
			if (parent != null && _parent != null && _parent.Name == parent.Name)
			{
				// _parent is cleared first, so a NamedNode parent's Remove finds no link left to
				// clear.
				_parent = null;
				if (!parent.Subcategories.IsReadOnly)
				{
					parent.Subcategories.Remove(this);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Removes the parent of the node.
		/// </summary>
		public void RemoveParent()
		{
			RemoveParent(this._parent);
		}
		#region IStreamSerializable Members

		/// <summary>
		/// Restores node data by a stream.
		/// </summary>
		/// <param name="stream">Stream to restore node from.</param>
		public NamedNode(System.IO.Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			// Reads the layout Save writes: id string, caption count, culture and caption pairs,
			// child count, then each child the same way. Disposing the reader would close stream
			// before the children are read.
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			_id = new Guid(reader.ReadString());
			int captionSize = reader.ReadInt32();
			for (int i = 0; i < captionSize; i++)
			{
				string strLanguage = reader.ReadString();
				string strText = reader.ReadString();
				SetCaption(new System.Globalization.CultureInfo(strLanguage), strText);
			}
			int countChildren = reader.ReadInt32();
			for (int i = 0; i < countChildren; i++)
			{
				AddChildAsCopy(stream);
			}
		}

		/// <summary>
		/// Add a copy of a child to the node.
		/// </summary>
		/// <param name="stream">Stream to restore node data.</param>
		protected virtual void AddChildAsCopy(System.IO.Stream stream)
		{
			// Each child reads from the same stream, right after its parent's data.
			AddChild(new NamedNode(stream));
		}
		/// <summary>
		/// Saves node to a stream.
		/// </summary>
		/// <param name="stream">Stream to save node to.</param>
		public virtual void Save(System.IO.Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			// Disposing the writer would close stream; children write to the same stream through
			// their own writers.
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write(Name);
			writer.Write(_caption.Keys.Count);
			foreach (System.Globalization.CultureInfo language in _caption.Keys)
			{
				writer.Write(language.ToString());
				writer.Write(_caption[language]);
			}
			writer.Write(Subcategories.Count);
			// Every child is a NamedNode because Add accepts nothing else.
			foreach (NamedNode child in this.Subcategories)
			{
				child.Save(stream);
			}
			writer.Flush();
		}

		#endregion // IStreamSerializable Members
	}
	/// <summary>
	/// Class for text database with hierarchy of categories.
	/// </summary>
	public class TextBaseCategory : NamedNode, ITextsBase, IList<ITextSource>
	{
		/// <summary>
		/// List of documents included in the node and the children.
		/// </summary>
		protected List<ITextSource> _documents = new List<ITextSource>();
		/// <summary>
		/// Root container for hierarchy.
		/// </summary>
		protected NamedTree _categories;
		/// <summary>
		/// Gets a container with the hierarchy.
		/// </summary>
		public virtual ICategories Categories
		{
			get
			{
				if (_categories == null)
				{
					// Built on first use, with this node as root.
					_categories = new NamedTree(this);
				}
				return _categories;
			}
		}
		/// <summary>
		/// Gets the list of documents stored in the node and its descendents if the passed category is a root.
		/// </summary>
		public virtual IList<ITextSource> TextSources
		{
			get
			{
				return this;
			}
		}
		/// <summary>
		/// Gets documents included in the passed category. Empty list if nothing found.
		/// </summary>
		/// <param name="category">Category to search.</param>
		/// <returns>found documents.</returns>
		public virtual IList<ITextSource> GetSources(ICategory category)
		{
			if (_categories == null)
			{
				_categories = new NamedTree(this);
			}
			// The cast throws if the tree returns a category that is not a TextBaseCategory.
			TextBaseCategory node = (TextBaseCategory)_categories[category];
			if (node == null)
			{
				// A new list each time, so adding to it changes nothing in the base.
				return new List<ITextSource>();
			}
			else
			{
				// The node itself, a live list of its documents.
				return node;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TextBaseCategory(): base(){}
		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="language">Language of a caption.</param>
		/// <param name="caption">Caption for a node</param>
		public TextBaseCategory(System.Globalization.CultureInfo language, string caption):
			base(language, caption)
		{
		}
		/// <summary>
		/// Constructor with 3 parameters.
		/// </summary>
		/// <param name="language">Language of a caption.</param>
		/// <param name="caption">Caption for a node.</param>
		/// <param name="name">String to generate id of a node.</param>
		public TextBaseCategory(System.Globalization.CultureInfo language, string caption, string name)
			: base(language, caption, name){}
		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="category">Category.</param>
		public TextBaseCategory(ICategory category): base(category){}
		/// <summary>
		/// Creates a copy of a child node and adds it as a child.
		/// </summary>
		/// <param name="child">Child node to be added as copy.</param>
		protected override void AddChildAsCopy(ICategory child)
		{
			Add(new TextBaseCategory(child));
		}
		/// <summary>
		/// Adds documents from the list.
		/// </summary>
		/// <param name="list">documents to be added.</param>
		public virtual void AddRange(ICollection<ITextSource> list)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}
			// Capacity grows once; each item then goes through AddDocument, so nulls throw,
			// duplicates are skipped and each document gets its link back to this category.
			_documents.Capacity = Math.Max(_documents.Capacity, _documents.Count + list.Count);
			foreach (ITextSource source in list)
			{
				((ICollection<ITextSource>)this).Add(source);
			}
		}
		#region IList<ITextSource> Members
		/// <summary>
		/// Gets index of a document.
		/// </summary>
		/// <param name="item">Document to search.</param>
		/// <returns>Index of the document or -1 if nothing found.</returns>
		int IList<ITextSource>.IndexOf(ITextSource item)
		{
			return _documents.IndexOf(item);
		}
		/// <summary>
		/// Inserts a document for a specific index.
		/// </summary>
		/// <param name="index">Index thit the document to be insereted to.</param>
		/// <param name="item">Document to insert.</param>
		void IList<ITextSource>.Insert(int index, ITextSource item)
		{
			InsertDocument(index, item);
		}
		/// <summary>
		/// Inserts a document for a specific index.
		/// </summary>
		/// <param name="index">Index thit the document to be insereted to.</param>
		/// <param name="item">Document to insert.</param>
		protected void InsertDocument(int index, ITextSource item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			// Unlike AddDocument, there is no duplicate check; the link back to this category is
			// added once.
			_documents.Insert(index, item);
			if (!item.Categories.Contains(this))
			{
				item.Categories.Add(this);
			}
		}
		/// <summary>
		/// Removes a document located at the specific index.
		/// </summary>
		/// <param name="index">Index of the document to remve.</param>
		void IList<ITextSource>.RemoveAt(int index)
		{
			DocumentRemoveAt(index);
		}
		/// <summary>
		/// Removes a document located at the specific index.
		/// </summary>
		/// <param name="index">Index of the document to remve.</param>
		protected void DocumentRemoveAt(int index)
		{
			ITextSource source = _documents[index];
			if (source != null)
			{
				_documents.RemoveAt(index);
				// Removes every link from the document to this category, not only the first.
				while(source.Categories.Remove(this)){}
			}
		}
		/// <summary>
		/// Gets and sets the document located at the specific index.
		/// </summary>
		/// <param name="index">Index of the document.</param>
		/// <returns>Document located at the index.</returns>
		ITextSource IList<ITextSource>.this[int index]
		{
			get
			{
				return _documents[index];
			}
			set
			{
				ITextSource source = _documents[index];
				_documents[index] = value;
				// Reference comparison; links change only when a different object is stored.
				if (value != source)
				{
					while (source != null && source.Categories.Remove(this)){}
					if (value != null && !value.Categories.Contains(this))
					{
						value.Categories.Add(this);
					}
				}
			}
		}
		#endregion // IList<ITextSource> Members
		#region ICollection<ITextSource> Members
		/// <summary>
		/// Appends a document to the collection.
		/// </summary>
		/// <param name="item">Document to be added.</param>
		void ICollection<ITextSource>.Add(ITextSource item)
		{
			AddDocument(item);
		}
		/// <summary>
		/// Appends a document to the collection.
		/// </summary>
		/// <param name="item">Document to be added.</param>
		protected void AddDocument(ITextSource item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (!_documents.Contains(item))
			{
				_documents.Add(item);
				if (!item.Categories.Contains(this))
				{
					item.Categories.Add(this);
				}
			}
		}
		/// <summary>
		/// Clears all documents from the collection.
		/// </summary>
		void ICollection<ITextSource>.Clear()
		{
			// Copied to an array because each removal changes _documents during the loop.
			ITextSource[] documents = _documents.ToArray();
			foreach(ITextSource source in documents)
			{
				TextSources.Remove(source);
			}
		}
		/// <summary>
		/// Determines whether an element is in the collection.
		/// </summary>
		/// <param name="item">Document ro search.</param>
		/// <returns>True if item found.</returns>
		bool ICollection<ITextSource>.Contains(ITextSource item)
		{
			return _documents.Contains(item);
		}
		/// <summary>
		/// Copies the elements of the collection to an array, starting at a particular Array index.
		/// </summary>
		/// <param name="array">destination array.</param>
		/// <param name="arrayIndex">index in the destination array.</param>
		void ICollection<ITextSource>.CopyTo(ITextSource[] array, int arrayIndex)
		{
			_documents.CopyTo(array, arrayIndex);
		}
		/// <summary>
		/// Gets the number of elements contained in the collection.
		/// </summary>
		int ICollection<ITextSource>.Count
		{
			get
			{
				return _documents.Count; 
			}
		}
		/// <summary>
		/// Returns false.
		/// </summary>
		bool ICollection<ITextSource>.IsReadOnly
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="item">Document to remove.</param>
		/// <returns>true if item was successfully removed from the collection; otherwise, false.</returns>
		bool ICollection<ITextSource>.Remove(ITextSource item)
		{
			return RemoveDocument(item);
		}
		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="item">Document to remove.</param>
		/// <returns>true if item was successfully removed from the collection; otherwise, false.</returns>
		protected bool RemoveDocument(ITextSource item)
		{
			if (item == null)
			{
				return false;
			}
			bool removed = _documents.Remove(item);
			// The document is unlinked from this category even when it was not in the list.
			while (item.Categories.Remove(this)){}
			return removed;
		}
		#endregion // ICollection<ITextSource> Members
		#region IEnumerable<ITextSource> Members
		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
		IEnumerator<ITextSource> IEnumerable<ITextSource>.GetEnumerator()
		{
			return _documents.GetEnumerator();
		}
		#endregion // IEnumerable<ITextSource> Members
		#region IEnumerable Members
		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>An IEnumerator object that can be used to iterate through the collection.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _documents.GetEnumerator();
		}
		#endregion // IEnumerable Members
		/// <summary>
		/// Adds a document to the root.
		/// </summary>
		/// <param name="root">Root category.</param>
		/// <param name="textSource">Document to be added.</param>
		protected static void AddToRoot(TextBaseCategory root, ITextSource textSource)
		{
			// Only the list is touched; the document's Categories is not updated.
			if (!root._documents.Contains(textSource))
			{
				root._documents.Add(textSource);
			}
		}
		/// <summary>
		/// Removes a document if it is not in children of he category.
		/// </summary>
		/// <param name="root">Category to search in.</param>
		/// <param name="textSource">Document to remove.</param>
		protected static void RemoveFromRoot(TextBaseCategory root, ITextSource textSource)
		{
			// The root keeps the document while any descendant still lists it.
			if (!IsDocumentInChildren(root, textSource))
			{
				root._documents.Remove(textSource);
			}
		}
		/// <summary>
		/// Adds a document to the lists of the categories.
		/// </summary>
		/// <param name="root">Root node of the hierarchy.</param>
		/// <param name="textSource">Document to add.</param>
		protected static void AddToHierarchy(TextBaseCategory root, ITextSource textSource)
		{
			if (textSource.Categories.Count > 0)
			{
				// Hierarchy excludes root, so only descendants receive the document; categories
				// that are not found or are not TextBaseCategory are skipped.
				CategoryDictionary hierarchy = CategoryGeneral.Hierarchy(root);
				foreach (ICategory cat in textSource.Categories)
				{
					TextBaseCategory category = hierarchy[cat] as TextBaseCategory;
					if (category != null && !category._documents.Contains(textSource))
					{
						category._documents.Add(textSource);
					}
				}
			}
		}
		/// <summary>
		/// Checks if a document belonged to any children of the category.
		/// </summary>
		/// <param name="root">Category to search in.</param>
		/// <param name="textSource">Document to check.</param>
		/// <returns>True if belonged to any children.</returns>
		protected static bool IsDocumentInChildren(TextBaseCategory root, ITextSource textSource)
		{
			if (textSource == null)
			{
				throw new ArgumentNullException("textSource");
			}

			// Searches all descendants, not only direct children; the foreach cast throws on a
			// descendant that is not a TextBaseCategory.
			foreach (TextBaseCategory category in CategoryGeneral.Hierarchy(root))
			{
				if (category.TextSources.Contains(textSource))
				{
					return true;
				}
			}
			return false;
		}
	}
}
