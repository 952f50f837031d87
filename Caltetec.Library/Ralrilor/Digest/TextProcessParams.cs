/*
 * Holds the options for one text-processing request and converts them to and from a DQ XML
 * element. The options are which reports to produce (a flag set), keyword and digest sizes, the
 * OCR converter choice, preprocessing switches, and user keyword and stop-word lists. Every
 * constructor that takes XML first runs the default constructor, so field initializers supply the
 * defaults, and LoadFromXml then overlays whatever elements are present; absent elements keep
 * those defaults. FillXmlElement writes the same names back and gives every requisition an
 * explicit Need, so reloading restores each flag. Clone relies on this round trip instead of
 * copying fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;

namespace Ralrilor.Digest {
  /// <summary>
  /// Required reports (also using to generate and parse XML files)
  /// </summary>
  [Flags]
  public enum Requisitions {
    None=0,
    Source=1,
    Keywords=2,
    Digest=4,
    NamedEntities=8,
    Structure=16,
    /// <summary>
    /// KeywordsOnly is another name for Keywords (value 2), not a separate bit, so setting or
    /// clearing either name affects the same flag.
    /// </summary>
    KeywordsOnly=Keywords,
  }
  
  /// <summary>
  /// Contains options for text processing
  /// </summary>
 public class TextProcessParams : ICloneable {
    /// <summary>
    /// <see cref="Requisitions"/>
    /// </summary>
    public Requisitions Requisitions=Document.AllRequisitions;


    public enum OcrConverterSelectionParams
    {
        PreferVector,
        PreferOCR,
        VectorOnly,
        OCROnly,
    }
    /// <summary>
    /// PreferVector is the first enum member (value 0), so a new instance uses PreferVector until
    /// XML or a caller sets this field.
    /// </summary>
    public OcrConverterSelectionParams Ocr;

    /// <summary>
    /// Number of key words which will be packed at the digest
    /// </summary>
    public int KeywordsNumber;

    /// <summary>
    /// Selects total digest size. If this value is &lt;0 then value means 
    /// part of the total document in format (-Value there 0.01=1%).
    /// If this value is &gt;0 then it means size in characters.
    /// </summary>
    public int DigestSize=10;

    /// <summary>
    /// Controls detection of a set expression. If it is true,
    /// then at the keywords exctraction stage will be used RSS tables, and therefore
    /// will be extracted to "set expressions".
    /// <see cref="Document.Keywords"/>
    /// <see cref="Entity.EntityType"/>
    /// </summary>
    public bool DetectSetExpression=true;

    #region Underlying
    public TextProcessParams() {
    }
    /// <summary>
    /// Both lists are the caller's own objects rather than copies, so later changes made through
    /// either reference are seen by both. A null list throws before anything is assigned.
    /// </summary>
    public TextProcessParams(List<WeightedWordItem> additionalKeywords
      ,List<WeightedWordItem> localStopWords) {
      if (additionalKeywords==null)
        throw new ArgumentNullException("additionalKeywords");
      if (localStopWords==null)
        throw new ArgumentNullException("localStopWords");

      AdditionalKeywords=additionalKeywords;
      LocalStopWords=localStopWords;
    }
    
    public TextProcessParams(Requisitions requisitions){
      this.Requisitions=requisitions;
    }
    /// <summary>
    /// The other fields keep their initializers; for example, DetectSetExpression stays true and
    /// both word lists start empty.
    /// </summary>
    public TextProcessParams(Requisitions requisitions,int keywordsNumber,int digestSize){
      this.Requisitions=requisitions;
      this.KeywordsNumber=keywordsNumber;
      this.DigestSize=digestSize;
    }

    /// <summary>
    /// Creates parameters from an XML string
    /// </summary>
    /// <param name="xmlString">string with XML file</param>
    public TextProcessParams(string xmlString) : this(){
      XmlDocument doc=new XmlDocument();
      // With no resolver, the loader does not fetch external DTDs or entities referenced by the
      // input.
      doc.XmlResolver=null;
      doc.LoadXml(xmlString);

      LoadFromXml(doc.DocumentElement);
    }
    /// <summary>
    /// The element's name is not checked; only its named children are read.
    /// </summary>
    public TextProcessParams(XmlElement root) : this(){
      LoadFromXml(root);
    }
    public TextProcessParams(Stream xmlData) : this(){
      XmlDocument doc=new XmlDocument();
      doc.XmlResolver=null;
      doc.Load(xmlData);
      LoadFromXml(doc.DocumentElement);
    }
    public TextProcessParams(XmlDocument doc) : this(){
      LoadFromXml(doc.DocumentElement);
    }
    #endregion
    #region Serialization
    /// <summary>
    /// Each step writes separate fields, so their order does not change the result. Every caller is
    /// a constructor that starts from field defaults, so the word lists are filled starting from
    /// empty.
    /// </summary>
    private void LoadFromXml(XmlElement root) {
      LoadRequisitions(root);
      LoadPreprocessParams(root);
      LoadLocalStopwords(root);
      LoadAdditionalKeywords(root);
    }

    /// <summary>
    /// When an element exists, a missing Need or any value other than NO (in any letter case) turns
    /// the switch on. For example, Need="no" gives false and Need="maybe" gives true. When an
    /// element is absent, its switch keeps its default: DOS formatting off, Unicode normalization
    /// on.
    /// </summary>
    private void LoadPreprocessParams(XmlElement root) {
      XmlElement node=root[NameElementPreprocessing];
      if (node!=null) {
        XmlElement nodeDosRemove=node[NameElementDosFormatRemoves];
        if (nodeDosRemove!=null) {
          XmlAttribute attrib=nodeDosRemove.Attributes[NameAttributeNeed];
          PreprocessDosFormatting=(attrib==null || attrib.Value.ToUpper()!=ValueAttributeNo);
        }

        XmlElement nnorm=node[NameElementUnicodeNormalization];
        if (nnorm!=null) {
          XmlAttribute attrib=nnorm.Attributes[NameAttributeNeed];
          PreprocessUnicodeNormalize=(attrib==null || attrib.Value.ToUpper()!=ValueAttributeNo);
        }
      }
      // Ocr changes only when a Converter attribute is present; an unrecognised value makes the
      // whole load fail with an XmlException.
      XmlElement ocrNode=root[NameElementOCR];
      if (ocrNode!=null) {
        XmlAttribute attrib=ocrNode.Attributes[NameAttributeConverter];
        if (attrib!=null) {
          Ocr=StringToOcrParams(attrib.Value);
        }
      }
    }

    /// <summary>
    /// These are stored lower-cased so that the lookup below ignores case.
    /// </summary>
    private static readonly string InvVectorOnly="VectorOnly".ToLowerInvariant();
    private static readonly string InvOcrOnly="OcrOnly".ToLowerInvariant();
    private static readonly string InvPreferVector="PreferVector".ToLowerInvariant();
    private static readonly string InvPreferOcr="PreferOcr".ToLowerInvariant();

    /// <summary>
    /// The input is lower-cased and trimmed before comparing. For example, " OCRONLY " becomes
    /// "ocronly" and maps to OCROnly, while "Vector" matches nothing and throws.
    /// </summary>
    private OcrConverterSelectionParams StringToOcrParams(string value) {
      value=value.ToLowerInvariant().Trim();
      if (value==InvVectorOnly)
        return OcrConverterSelectionParams.VectorOnly;
      if (value==InvOcrOnly)
        return OcrConverterSelectionParams.OCROnly;
      if (value==InvPreferOcr)
        return OcrConverterSelectionParams.PreferOCR;
      if (value==InvPreferVector)
        return OcrConverterSelectionParams.PreferVector;

      throw new XmlException("Converter attribute have unknown value");
    }

    /// <summary>
    /// Each child element becomes one stop word with weight 1.0 and its InnerText as the word. A
    /// missing or unusable Lang attribute leaves InvariantCultureInfo.Instance as the language, and
    /// any Weight attribute is ignored here.
    /// </summary>
    private void LoadLocalStopwords(XmlElement root) {
      XmlElement stopwordsNode=root[NameElementLocalStopWords];
      if (stopwordsNode!=null) {
        foreach (XmlElement curr in stopwordsNode.ChildNodes) {
          CultureInfo language=InvariantCultureInfo.Instance;
          XmlAttribute attr=curr.Attributes[NameAttributeLanguage];
          if (attr!=null) {
            try {
              language=LanguagesUtilites.XmlStringToLanguage(attr.Value);
            } catch {
            }
          }
          LocalStopWords.Add(new WeightedWordItem(curr.InnerText,language));
        }
      }
    }
    /// <summary>
    /// Each child element becomes one additional keyword. The language falls back to
    /// InvariantCultureInfo.Instance as for stop words, and the weight defaults to 1.0 when no
    /// Weight attribute exists.
    /// </summary>
    private void LoadAdditionalKeywords(XmlElement root) {
      XmlElement allkeyNode=root[NameElementAdditionalKeywords];
      if (allkeyNode!=null) {
        foreach (XmlElement curr in allkeyNode.ChildNodes) {
          CultureInfo language=InvariantCultureInfo.Instance;
          XmlAttribute attr=curr.Attributes[NameAttributeLanguage];
          try {
            if (attr!=null) {
              language=LanguagesUtilites.XmlStringToLanguage(attr.Value);
            }
          } catch {
          }
          float fweight=1.0f;
          XmlAttribute weightAttr=curr.Attributes[NameAttributeWeight];
          // The weight is parsed with invariant formatting, so "0.75" is accepted but "0,75" fails
          // and aborts the load with an IOException.
          if (weightAttr!=null&&
            !float.TryParse(weightAttr.Value,NumberStyles.Float,NumberFormatInfo.InvariantInfo,out fweight))
            {
              throw new IOException("Invalid float-point format of \""+NameAttributeWeight+"\" attribute: "+weightAttr.Value);
          }
          WeightedWordItem word=new WeightedWordItem(curr.InnerText,fweight,language);
          AdditionalKeywords.Add(word);
        }
      }
    }
    /// <summary>
    /// A present element sets the flag; Need="NO" then clears it, "YES" keeps it, and any other
    /// value throws. An absent element leaves the flag exactly as it was. The element is returned
    /// even when cleared, so callers can still read its Number and other attributes.
    /// </summary>
    private XmlElement ReadRequisition(XmlElement reqRoot,string reqElementName,Requisitions requisition) {
      XmlElement reqElem=reqRoot[reqElementName];
      if (reqElem!=null) {
        Requisitions|=requisition;
        XmlAttribute reqAttrib=reqElem.Attributes[NameAttributeNeed];
        if (reqAttrib!=null) {
          string value=reqAttrib.Value.ToUpper();
          if (value==ValueAttributeNo) {
            Requisitions&=~requisition;
          }
          else if (value!=ValueAttributeYes) {
            throw new IOException("Invalid attribute "+reqElementName+" value: \""+reqAttrib.Value+"\" - must be \"YES\" or \"NO\"");
          }
          //else do nothing
        }
      }
      return reqElem;
    }
    /// <summary>
    /// A DQ element without a Requisitions child leaves every flag, KeywordsNumber, DigestSize and
    /// DetectSetExpression unchanged.
    /// </summary>
    private void LoadRequisitions(XmlElement root) {
      XmlElement reqRoot=root[NameElementRequisitions];
      if (reqRoot!=null) {
        ReadRequisition(reqRoot,NameElementSource,Requisitions.Source);
        ReadRequisition(reqRoot,NameElementStructure,Requisitions.Structure);
        XmlElement keywordsRoot=ReadRequisition(reqRoot,NameElementKeywords,Requisitions.Keywords);
        if (keywordsRoot!=null) {
          XmlAttribute numberAttrib=keywordsRoot.Attributes[NameAttributeNumber];
          // TryParse writes straight into KeywordsNumber using invariant integer rules. Any text
          // other than a plain integer, such as "10.5", throws.
          if (numberAttrib!=null &&
              !int.TryParse(numberAttrib.Value,NumberStyles.Integer,NumberFormatInfo.InvariantInfo,out KeywordsNumber)){
            throw new IOException("Attribute \""+NameAttributeNumber+"\" have wrong integer format: \""+numberAttrib.Value+"\"");
          }
          // SetExpressions accepts only YES or NO in any letter case; any other value throws
          // instead of being ignored.
          XmlAttribute setAttrib=keywordsRoot.Attributes[NameAttributeSetExpressions];
          if (setAttrib != null) {
            if (setAttrib.Value.ToUpper() == ValueAttributeYes) {
              DetectSetExpression = true;
            } else if (setAttrib.Value.ToUpper() == ValueAttributeNo) {
              DetectSetExpression = false;
            } else {
              throw new IOException("Attribute "+NameAttributeSetExpressions+" must have value \""+ValueAttributeYes+"\" or \""+ValueAttributeNo+"\"");
            }
          }
        }
        // For Summary's Number, a trailing "%" means a share of the document and a bare integer
        // means a size in characters.
        XmlElement digestRoot=ReadRequisition(reqRoot,NameElementSummary,Requisitions.Digest);
        if (digestRoot!=null) {
          XmlAttribute numberAttrib=digestRoot.Attributes[NameAttributeNumber];
          if (numberAttrib!=null) {
            string numberStr=numberAttrib.Value;
            if (numberStr.EndsWith("%")) {
              numberStr=numberStr.Substring(0,numberStr.Length-1);
              float fx;
              if (!float.TryParse(numberStr,NumberStyles.Float,NumberFormatInfo.InvariantInfo,out fx)) {
                throw new IOException("Attribute \""+NameAttributeNumber+"\" have wrong float format: \""+numberStr+"\"");
              }
              // The percentage is stored negated in hundredths of a percent. For example, "12.5%"
              // gives fx = 12.5 and DigestSize = round(-1250) = -1250, while "300" gives
              // DigestSize = 300.
              DigestSize=(int)Math.Round(-fx*100);
            }
            else if (!int.TryParse(numberAttrib.Value,NumberStyles.Integer,NumberFormatInfo.InvariantInfo,out DigestSize)) {
              throw new IOException("Attribute \""+NameAttributeNumber+"\" have wrong integer format: \""+numberAttrib.Value+"\"");
            }
          }
        }
        ReadRequisition(reqRoot,NameElementEntities,Requisitions.NamedEntities);
      }
    }

    public string ToXmlString() {
      return ToXmlDocument().OuterXml;
    }
    public XmlDocument ToXmlDocument(){
      XmlDocument doc=new XmlDocument();
      // The root is DQ with Type="ANNOTATE"; LoadFromXml reads neither the root name nor Type.
      doc.LoadXml("<"+NameElementRoot+" Type=\"ANNOTATE\" />");
      XmlElement root=doc.DocumentElement;
      FillXmlElement(root);
      return doc;
    }
    /// <summary>
    /// Writes into an element the caller supplies, which lets TextProcessingResult nest these
    /// options under its own DQ child. It writes requisitions first, then preprocessing and OCR,
    /// then stop words, then additional keywords.
    /// </summary>
    public void FillXmlElement(XmlElement root) {
      StoreRequisitions(root);
      StorePreprocessParams(root);
      StoreLocalStopwords(root);
      StoreAdditionalKeywords(root);
    }

    /// <summary>
    /// Both switches are always written with an explicit Need, so a reload reproduces them
    /// regardless of the defaults.
    /// </summary>
    private void StorePreprocessParams(XmlElement root) {
      XmlElement preprocessNode=XmlHelper.AppendChild(root,NameElementPreprocessing);
      AppendRequisitionElement(preprocessNode,NameElementDosFormatRemoves,PreprocessDosFormatting);
      AppendRequisitionElement(preprocessNode,NameElementUnicodeNormalization,PreprocessUnicodeNormalize);

      XmlElement ocrNode=XmlHelper.AppendChild(root,NameElementOCR);
      XmlHelper.AppendAttribute(ocrNode,NameAttributeConverter,OcrParamsToString(Ocr));
    }
    /// <summary>
    /// The written names lower-case to the same strings StringToOcrParams looks for, so a written
    /// value always reads back. A value outside the four members, such as
    /// (OcrConverterSelectionParams)7, throws and stops serialisation.
    /// </summary>
    private string OcrParamsToString(OcrConverterSelectionParams value) {
      switch (value) {
        case OcrConverterSelectionParams.OCROnly:
          return ValueOcrOnly;
        case OcrConverterSelectionParams.VectorOnly:
          return ValueVectorOnly;
        case OcrConverterSelectionParams.PreferOCR:
          return ValuePreferOcr;
        case OcrConverterSelectionParams.PreferVector:
          return ValuePreferVector;
        default:
          throw new ArgumentOutOfRangeException("Unknown OcrConverterSelectionParams value");
      }
    }
    /// <summary>
    /// The element is omitted when the list is empty. Languages are saved as two-letter codes, so
    /// en-US is written as "en", and InvariantCultureInfo.Instance is written as "ne", which reads
    /// back as that same instance. Weights are not stored, so reloaded stop words get 1.0.
    /// </summary>
    private void StoreLocalStopwords(XmlElement root) {
      if (LocalStopWords.Count>0) {
        XmlElement stopWordsNode=XmlHelper.AppendChild(root,NameElementLocalStopWords);
        foreach (WeightedWordItem word in LocalStopWords)
        {
          XmlElement elem=XmlHelper.AppendChild(stopWordsNode,NameElementWord);
          XmlHelper.AppendAttribute(elem,NameAttributeLanguage,word.Language.TwoLetterISOLanguageName);
          elem.InnerText=word.Word;
        }
      }
    }
    private void StoreAdditionalKeywords(XmlElement root) {
      if (AdditionalKeywords.Count>0) {
        XmlElement allkeywordsNode=XmlHelper.AppendChild(root,NameElementAdditionalKeywords);
        foreach (WeightedWordItem word in AdditionalKeywords) {
          XmlElement elem=XmlHelper.AppendChild(allkeywordsNode,NameElementWord);
          XmlHelper.AppendAttribute(elem,NameAttributeLanguage,word.Language.TwoLetterISOLanguageName);
          // The weight is written in invariant format, so 0.5 is written as "0.5", which the
          // invariant parse in LoadAdditionalKeywords accepts.
          XmlHelper.AppendAttribute(elem,NameAttributeWeight,word.Weight.ToString(NumberFormatInfo.InvariantInfo));
          elem.InnerText=word.Word;
        }
      }
    }
    /// <summary>
    /// Every requisition gets an element with Need YES or NO. Keywords and Summary always carry
    /// their Number attribute, even when their Need is NO.
    /// </summary>
    private void StoreRequisitions(XmlElement root){
      XmlElement reqNode=XmlHelper.AppendChild(root,NameElementRequisitions);
      AppendRequisitionElement(reqNode,NameElementSource,(Requisitions&Requisitions.Source)!=Requisitions.None);
      AppendRequisitionElement(reqNode,NameElementStructure,(Requisitions&Requisitions.Structure)!=Requisitions.None);
      XmlElement keywordsNode=AppendRequisitionElement(reqNode,NameElementKeywords,(Requisitions&Requisitions.Keywords)!=Requisitions.None);
      XmlHelper.AppendAttribute(keywordsNode,NameAttributeNumber,KeywordsNumber.ToString());
      XmlHelper.AppendAttribute(keywordsNode,NameAttributeSetExpressions,BoolToYesNo(DetectSetExpression));

      XmlElement digestRoot=AppendRequisitionElement(reqNode,NameElementSummary,(Requisitions&Requisitions.Digest)!=Requisitions.None);

      // This is the reverse of the "%" parse: -1250 gives 1250 / 100 = 12.5 and is written as
      // "12.5%", which loads back as -1250. Zero and positive sizes are written as plain integers.
      if (DigestSize<0) {
        XmlHelper.AppendAttribute(digestRoot,NameAttributeNumber,(-DigestSize/100.0f).ToString(NumberFormatInfo.InvariantInfo)+"%");
      }
      else {
        XmlHelper.AppendAttribute(digestRoot,NameAttributeNumber,DigestSize.ToString());
      }

      AppendRequisitionElement(reqNode,NameElementEntities,(Requisitions&Requisitions.NamedEntities)!=Requisitions.None);
    }
    /// <summary>
    /// Loading and storing share these names, so changing one alters both the format written and
    /// the format accepted.
    /// </summary>
    private const string NameElementRoot="DQ";
    private const string NameElementRequisitions="Requisitions";
    private const string NameElementSource="Source";
    private const string NameElementStructure="Structure";
    private const string NameElementKeywords="Keywords";
    private const string NameAttributeNeed="Need";
    private const string ValueAttributeYes="YES";
    private const string ValueAttributeNo="NO";
    private const string NameAttributeNumber="Number";
    private const string NameAttributeSetExpressions="SetExpressions";
    private const string NameElementSummary="Summary";
    private const string NameElementEntities="Entities";
    private const string NameElementLocalStopWords="AdditionalStopWords";
    private const string NameElementWord="Word";
    private const string NameAttributeLanguage="Lang";
    private const string NameElementAdditionalKeywords="AdditionalKeywords";
    private const string NameAttributeWeight="Weight";
    private const string NameElementPreprocessing="Preprocessing";
    private const string NameElementDosFormatRemoves="DOSFormatingRemoves";
    private const string NameElementUnicodeNormalization="UnicodeNormalization";
    private const string NameElementOCR="OCR";
    private const string NameAttributeConverter="Converter";
    private const string ValueVectorOnly="VectorOnly";
    private const string ValueOcrOnly="OcrOnly";
    private const string ValuePreferVector="PreferVector";
    private const string ValuePreferOcr="PreferOcr";

    /// <summary>
    /// The element is returned so callers can add Number and other attributes to it.
    /// </summary>
    private static XmlElement AppendRequisitionElement(XmlElement element,string childName,bool need) {
      XmlElement keywordsNode=XmlHelper.AppendChild(element,childName);
      XmlHelper.AppendAttribute(keywordsNode,NameAttributeNeed,BoolToYesNo(need));
      return keywordsNode;
    }
    /// <summary>
    /// Creates or overwrites the file using StreamWriter's default UTF-8 encoding.
    /// </summary>
    public void SaveToFile(string filepath) {
      using (StreamWriter sw=new StreamWriter(filepath)) {
        sw.Write(ToXmlString());
        sw.Close();
      }
    }
    private static string BoolToYesNo(bool value) {
      if (!value)
        return ValueAttributeNo;
      return ValueAttributeYes;
    }
    
    #endregion

    #region ICloneable Members

    object ICloneable.Clone() {
      return Clone();
    }

    /// <summary>
    /// Serialising to XML and parsing back gives the clone new lists and new WeightedWordItem
    /// objects, so editing it does not touch the original. As a side effect, each word's culture is
    /// rebuilt from its two-letter code, so en-US becomes en, and stop-word weights reset to 1.0.
    /// </summary>
    public TextProcessParams Clone() {
      return new TextProcessParams(this.ToXmlDocument());
    }

    #endregion


    /// <summary>
    /// Represents enable preprocess DOS CR-LF CR-CR CRCRLF to CRLF CRLF
    /// </summary>
    public bool PreprocessDosFormatting=false;

    /// <summary>
    /// Enable unicode FormKC normalization
    /// </summary>
    public bool PreprocessUnicodeNormalize=true;

    /// <summary>
    /// List of additional words with their weights for
    /// additional digestization of the content.
    /// The word in big contexts can be simpliest with
    /// huge(but not more that 1.0) weight.
    /// </summary>
    public readonly List<WeightedWordItem> AdditionalKeywords=new List<WeightedWordItem>();

    /// <summary>
    /// The word(s) list which will in digestization process.
    /// The weight of more than one also affects to the word
    /// </summary>    
    public readonly List<WeightedWordItem> LocalStopWords=new List<WeightedWordItem>();
  }
}
