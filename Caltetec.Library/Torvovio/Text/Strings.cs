/*
 * Keeps text as a list of lines. Text set through Text, Insert, Append or the indexer is split
 * into lines by StringToCollection, and the Text getter joins the lines back with "\r\n".
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace Torvovio.Text {
	public class Strings:IEnumerable {
		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return ((IEnumerable)strings).GetEnumerator();
		}

		#endregion

		protected StringCollection strings=new StringCollection();
		public Strings() {
		}
		public void Clear() {
			strings.Clear();
		}
		/// <summary>
		/// Cuts at each character the helper rejects as a non-terminator, and treats a "\r\n" or
		/// "\n\r" pair as a single break. Text that ends in a break adds no empty last line, and
		/// empty text gives no lines.
		/// </summary>
		protected StringCollection StringToCollection(string text) {
			StringCollection res=new StringCollection();
			int pos=0; 
			for(int i=0; i<text.Length; i++)
				if(!TextUtilites.IsNotParagraphTerminator(text[i])) {
					res.Add(text.Substring(pos, i-pos)); 
					if(i+1<text.Length) {
						if(text[i]=='\r' && text[i+1]=='\n' || text[i]=='\n' && text[i+1]=='\r')
							i++; // Пропускаем второй символ
					}
					pos=i+1;
				}
			if(pos<text.Length) res.Add(text.Substring(pos));
			return res;
		}
		public void Insert(string text, int ind) {
			StringCollection nl=StringToCollection(text);
			// Empty text still inserts one empty line, so Count always grows.
			if(nl.Count==0) {
				strings.Insert(ind, "");
				return;
			}
			for(int i=0; i<nl.Count; i++) {
				strings.Insert(ind+i, nl[i]);
			}
		}

		public void Append(string text) {
			this.Insert(text, this.Count);
		}

		public void Delete(int ind) {
			strings.RemoveAt(ind);
		}

		public override string ToString() {
			return Text;
		}

		public string this[int ind] { 
			get {return strings[ind];}
			set {
				StringCollection nl=this.StringToCollection(value);
				switch(nl.Count) {
					case 0 : strings[ind]=""; break;
					case 1 : strings[ind]=nl[0]; break;
					default:
						strings.RemoveAt(ind);
						// Inserting from the last piece backwards at the same index leaves the
						// pieces in their original order.
						for(int i=nl.Count-1; i>=0; i--)
							strings.Insert(ind, nl[i]);
						break;
				}
			}
		}

		public string Text { 
			get {
				StringBuilder res=new StringBuilder(4096);
				for(int i=0; i<strings.Count; i++) {
					if(i==0) res.Append(strings[i]);
					else res.Append("\r\n"+strings[i]);
				}
				return res.ToString();
			}
			set {strings=StringToCollection(value);}
		}

		public int Count {
			get {return strings.Count;}
		}
	}
}
