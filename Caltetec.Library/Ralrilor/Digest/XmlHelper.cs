/*
 * Static helpers for building and reading DOM elements. They append children and attributes
 * through the element's owner document, check an element's name, escape text for XML, and read
 * int, string and bool attributes, falling back to a caller-given default.
 */
using System;
using System.Xml;
using System.IO;

namespace Ralrilor.Digest {
  public class XmlHelper {
    /// <summary>
    /// InnerText holds the raw value and the DOM escapes it on output, so callers pass unescaped
    /// text.
    /// </summary>
    public static void AppendAttribute(XmlElement element,string name,string value) {
      XmlAttribute attr=element.OwnerDocument.CreateAttribute(name);
      attr.InnerText=value;
      element.Attributes.Append(attr);
    }
    public static XmlElement AppendChild(XmlElement element,string childName) {
      XmlElement child=element.OwnerDocument.CreateElement(childName);
      element.AppendChild(child);
      return child;
    }
    public static XmlElement AppendChild(XmlElement element,string childName,string innerText) {
      XmlElement child=element.OwnerDocument.CreateElement(childName);
      element.AppendChild(child);
      child.InnerText=innerText;
      return child;
    }
    public static void CheckElementName(XmlElement element,string expectedName) {
      if (element.Name!=expectedName) {
        throw new IOException("It expected element <"+expectedName+">, but <"+element.Name+"> found.");
      }
    }
    /// <summary>
    /// Ampersands are replaced first; doing it later would escape again the &amp; in every entity
    /// just produced. Example: a&lt;"b" becomes a&amp;lt;&amp;quot;b&amp;quot;.
    /// </summary>
    public static string QuoteXmlString(string unquoted) {
      string content=unquoted.Replace("&","&amp;");
      content=content.Replace("<","&lt;").Replace(">","&gt;");
      content=content.Replace("'","&apos;").Replace("\"","&quot;");
      return content;
    }

    /// <summary>
    /// A missing attribute, or one that int.TryParse rejects under the current culture such as
    /// "12x", yields defValue.
    /// </summary>
    public static int GetIntAttribute(XmlElement element,string attributeName,int defValue) {
      int res=defValue;
      XmlAttribute attr=element.Attributes[attributeName];
      if (attr!=null && !int.TryParse(attr.Value,out res)) {
        res=defValue;
      }
      return res;
    }

    public static string GetStringAttribute(XmlElement element,string attributeName,string defValue) {
      string res=defValue;
      XmlAttribute attr=element.Attributes[attributeName];
      if (attr!=null) {
        res=attr.Value;
      }
      return res;
    }
    /// <summary>
    /// Accepts yes/true and no/false in any letter case. Any other value, such as "1", keeps
    /// defValue instead of throwing.
    /// </summary>
    public static bool GetBoolAttribute(XmlElement element,string attributeName,bool defValue) {
      bool res=defValue;
      XmlAttribute attr=element.Attributes[attributeName];
      if (attr!=null) {
        string low=attr.Value.ToLowerInvariant();
        if (low=="yes"||low=="true") {
          res=true;
        }
        else if (low=="no"||low=="false") {
          res=false;
        }
      }
      return res;
    }
  }
}
