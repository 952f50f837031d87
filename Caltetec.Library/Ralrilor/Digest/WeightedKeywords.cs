/*
 * Plain data holders for words tied to a culture. WeightedWordItem adds a float weight that
 * defaults to 1.0, and both types default the culture to the shared InvariantCultureInfo.Instance
 * when none is given. The shorter constructors chain to the full one.
 */
using System.Globalization;

namespace Ralrilor.Digest {
  public class WeightedWordItem {
    public CultureInfo Language;
    public string Word;
    public float Weight;

    public WeightedWordItem(string word) : this(word,1.0f,InvariantCultureInfo.Instance) {
    }
    public WeightedWordItem(string word,CultureInfo language) : this(word,1.0f,language){
    }


    public WeightedWordItem(string word,float weight,CultureInfo language){
      this.Word=word;
      this.Weight=weight;
      this.Language=language;
    }
  }

  public class StopWordItem {
    public string Word;
    public CultureInfo Language;
    
    public StopWordItem(string word) : this(word,InvariantCultureInfo.Instance) {
    }
    public StopWordItem(string word,CultureInfo language) {
      this.Word=word;
      this.Language=language;
    }
  }
}
