using System;
using System.Collections.Generic;

namespace Ralrilor.Digest {
  internal static class EntityTypeUtilites {
    /// <summary>
    /// Parsing ignores case, and any string that fails to parse, including null, falls back to
    /// Common rather than throwing. A numeric string such as "3" parses to GeoPlace.
    /// </summary>
    internal static EntityType StringToET(string str) {
      try
      {
        return (EntityType)Enum.Parse(typeof(EntityType), str, true);
      }
      catch
      {
        return EntityType.Common;
      }
    }
    internal static string ETToString(EntityType et) {
      return et.ToString();
    }
  }

  /// <summary>
  /// Type of entity
  /// </summary>
  public enum EntityType {
    /// <summary>
    /// Can applies to any type of entity
    /// </summary>
    Common,

    /// <summary>
    /// Entity extraceted from the content of the file
    /// </summary>
    Keyword,

    /// <summary>
    /// Person names
    /// </summary>
    Person,

    /// <summary>
    /// Name of the Place
    /// </summary>
    GeoPlace,

    /// <summary>
    /// URL
    /// </summary>
    Uri,

    /// <summary>
    /// Phone number
    /// </summary>
    PhoneNumber,

    /// <summary>
    /// Real address
    /// </summary>
    Address,

    /// <summary>
    /// Number
    /// </summary>
    Number,

    /// <summary>
    /// Word(phrase) specified by the user
    /// </summary>
    AdditionalKeyword,

    /// <summary>
    /// Time&amp;Date
    /// </summary>
    DateTime
  }

  /// <summary>
  /// Represents a named entity
  /// </summary>
  public class Entity : ITextSource {
    internal Document owner;

    /// <summary>
    /// Parent Document
    /// </summary>
    public Document Owner {
      get { return owner; }
    }

    private string text="";
    public string Text
      {
        get { return text; }
        set { text = value; }
      }

    double? weight;
    public double Weight {
      // Until a weight is set, the weight is the current number of entries, so three fragments
      // give 3.0. Once set, the weight no longer follows the entries.
      get { return weight ?? Entries.Count; }
      set { weight=value; }
    }
    
    internal List<Fragment> entries=new List<Fragment>();
    /// <summary>
    /// Returns the live list, so fragments added through it change the default Weight.
    /// </summary>
    public List<Fragment> Entries {
      get { return entries; }
    }

    internal string key="";
    public string Key {
      get { return key; }
    }

    internal EntityType entityType;
    public EntityType EntityType {
      get { return entityType; }
    }

    public Entity() {
    }
    public Entity(EntityType entityType,Document owner,string key,string text) {
      this.entityType=entityType;
      this.owner=owner;
      this.key=key;
      this.text=text;
    }
  }
}
