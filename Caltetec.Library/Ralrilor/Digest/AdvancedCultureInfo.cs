/*
 * Culture classes whose NativeName is lower-cased and then given a capital first letter, using the
 * culture itself for both casing steps. InvariantCultureInfo is one shared invariant culture that
 * reports the native name "Neutral" and the language code "ne".
 */
using System;
using System.Globalization;

namespace Ralrilor.Digest {
  /// <summary>
  /// Provides properties, which CultureInfo doesn't have.
  /// </summary>
  public class AdvancedCultureInfo : System.Globalization.CultureInfo {
    public AdvancedCultureInfo(string lang)
      : base(lang) {
    }
    public AdvancedCultureInfo(int culture)
      : base(culture) {
    }
    public override string NativeName {
      get {
        // Example: a base name "ENGLISH" becomes "english" and then "English". An empty name skips
        // the capitalisation and comes back empty.
        string name=base.NativeName.ToLower(this);
        if (name.Length>0) {
          name=Char.ToUpper(name[0],this)+name.Substring(1);
        }
        return name;
      }
    }
  }

  /// <summary>
  /// Superset of InvariantCulture
  /// </summary>
  public class InvariantCultureInfo : AdvancedCultureInfo {
    static InvariantCultureInfo _Instance=new InvariantCultureInfo();

    protected InvariantCultureInfo() : base("") {
    }
    public override string NativeName {
      get {
        return "Neutral";
      }
    }

    public static InvariantCultureInfo Instance {
      get {
        return _Instance;
      }
    }
    public override string TwoLetterISOLanguageName {
      get {
        return "ne";
      }
    }
  }
}
