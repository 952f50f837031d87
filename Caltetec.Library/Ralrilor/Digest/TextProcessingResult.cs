/*
 * Bundles the documents produced for one request with that request's parameters and input file
 * names, and reads and writes them as a RalrilorDigest XML tree. Writing runs FillXmlElement, then
 * FillAdditionalInfo (version attributes, base response content, DQ parameters, Files), then one
 * Document element per document with per-document requisitions. Reading checks the root name and
 * MinVer, rebuilds parameters, documents and files, and then passes the same root to
 * LoadFromXmlElement. ToArray serialises a copy under other requisitions without changing this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Ralrilor.Digest {
  public class TextProcessingResult : BaseResponse {
    private const string NameElementDocument="Document";
    private const string NameElementDocuments="Documents";
    private const string NameElementRoot="RalrilorDigest";
    private const string NameAttributeMinver="MinVer";
    private const string NameAttributeMaxver="MaxVer";
    private const string NameElementProcessParams="DQ";
    private const string NameElementFiles="Files";
    private const string NameElementFile="File";

    private List<Document> documents=new List<Document>();
    public List<Document> Documents {
      get { return documents; }
    }
    private TextProcessParams queryParams;
    public TextProcessParams QueryParams {
      get { return queryParams; }
      set { queryParams=value; }
    }
    private List<string> files=new List<string>();
    public List<string> Files {
      get {
        return files;
      }
      set {
        files=value;
      }
    }

    /// <summary>
    /// The file names are copied into a new list, so later changes to the caller's list are not
    /// seen here.
    /// </summary>
    public TextProcessingResult(List<string> filenames,TextProcessParams textParams) {
      files=new List<string>();
      files.AddRange(filenames);
      queryParams=textParams;
    }

    public TextProcessingResult() {
      files=new List<string>();
    }
    /// <summary>
    /// LoadFromXml and LoadFromXmlElement both read the same root element, one after the other.
    /// </summary>
    public TextProcessingResult(string xmlString) {
      XmlDocument doc=new XmlDocument();
      doc.XmlResolver=null;
      doc.LoadXml(xmlString);
      LoadFromXml(doc.DocumentElement);
      LoadFromXmlElement(doc.DocumentElement);
    }
    public TextProcessingResult(Stream xmlData) {
      XmlDocument doc=new XmlDocument();
      doc.XmlResolver=null;
      doc.Load(xmlData);
      LoadFromXml(doc.DocumentElement);
      LoadFromXmlElement(doc.DocumentElement);
    }
    /// <summary>
    /// When there are no query parameters, req stays None, so every document is written with no
    /// requisitions.
    /// </summary>
    public override void FillXmlElement(XmlElement root) {
      Requisitions req=Requisitions.None;
      if (queryParams!=null) {
        req=queryParams.Requisitions;
      }
      FillAdditionalInfo(root);
      XmlElement documentsNode=XmlHelper.AppendChild(root,NameElementDocuments);
      foreach (Document doc in Documents) {
        XmlElement docElement=XmlHelper.AppendChild(documentsNode,NameElementDocument);
        // Each document gets its own copy of the flags, so trimming one document's requisitions
        // does not affect the next.
        Requisitions currentReq=req;
        
        // Delete source scructure if file is long
        if (!NeedToSaveSourceStructure(doc) &&
             (currentReq&Requisitions.Source)!=Requisitions.None
           )
        {
          // Example: a document with LargeSizeWarning and Source|Structure|Keywords requested is
          // written with Keywords only. If Source was not requested, Structure is kept even for
          // large documents.
          currentReq&=~Requisitions.Source;
          currentReq&=~Requisitions.Structure;
        }
        doc.FillXmlElement(docElement,currentReq);
      }
    }

    /// <summary>
    /// Compares each warning's integer code with LargeSizeWarning, which is 4; a document with no
    /// warnings keeps its source and structure.
    /// </summary>
    private static bool NeedToSaveSourceStructure(Document document) {
      foreach (LogMessage msg in document.Warnings) {
        if (msg.Code==(int)WarningCodes.LargeSizeWarning) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// The root must be named RalrilorDigest or an IOException is thrown; ToXMLDocument creates
    /// such a root. The attributes, base content, DQ and Files elements are written before the
    /// Documents element.
    /// </summary>
    private void FillAdditionalInfo(XmlElement root) {
      XmlHelper.CheckElementName(root,NameElementRoot);
      XmlHelper.AppendAttribute(root,NameAttributeMinver,"1");
      XmlHelper.AppendAttribute(root,NameAttributeMaxver,"1");
      base.FillXmlElement(root);
      if (queryParams!=null) {
        XmlElement queryParamsNode=XmlHelper.AppendChild(root,NameElementProcessParams);
        queryParams.FillXmlElement(queryParamsNode);
      }
      FillFilesElement(root);
    }
    /// <summary>
    /// MinVer must be present, parse as an integer and equal 1. MaxVer is written on save but not
    /// read here.
    /// </summary>
    private void LoadFromXml(XmlElement root) {
      if (root.Name!=NameElementRoot) {
        throw new IOException("Root element must have name \""+NameElementRoot+"\"");
      }
      XmlAttribute verAtr=root.Attributes[NameAttributeMinver];
      if (verAtr==null)
        throw new IOException("Root element have not attribute \""+NameAttributeMinver+"\"");
      int ver;
      if (!int.TryParse(verAtr.Value,out ver))
        throw new IOException("Attribute \""+NameAttributeMinver+"\" is not integer");
      if (ver!=1)
        throw new IOException("Unsupported version of digest format");
      XmlElement paramsElement=root[NameElementProcessParams];
      if (paramsElement!=null) {
        queryParams=new TextProcessParams(paramsElement);
      }
      else {
        queryParams=null;
      }

      documents=new List<Document>();
      XmlElement documentsNode=root[NameElementDocuments];
      if (documentsNode!=null) {
        // GetElementsByTagName matches Document elements at any depth below Documents, in document
        // order.
        foreach (XmlElement element in documentsNode.GetElementsByTagName(NameElementDocument)) {
          documents.Add(new Document(element));
        }
      }
      LoadFiles(root);
    }
    private void FillFilesElement(XmlElement root) {
      XmlElement filesNode=XmlHelper.AppendChild(root,NameElementFiles);
      foreach (string filename in files) {
        XmlElement node=XmlHelper.AppendChild(filesNode,NameElementFile);
        node.InnerText=filename;
      }
    }
    /// <summary>
    /// Replaces the file list rather than appending to it, so the result holds only the names read
    /// from this root.
    /// </summary>
    private void LoadFiles(XmlElement root) {
      files=new List<string>();
      XmlElement filesNode=root[NameElementFiles];
      if (filesNode!=null) {
        foreach (XmlElement fileNode in filesNode.GetElementsByTagName(NameElementFile)) {
          files.Add(fileNode.InnerText);
        }
      }
    }

    public string ToXMLString() {
      return ToXMLDocument().OuterXml;
    }
    public XmlDocument ToXMLDocument() {
      XmlDocument doc=new XmlDocument();
      doc.LoadXml("<"+NameElementRoot+"/>");
      XmlElement root=doc.DocumentElement;
      FillXmlElement(root);
      return doc;
    }

    /// <summary>
    /// Serialises a temporary result that shares this document list and copies the file list and
    /// parameters. Only the requisitions differ, and only in that temporary result.
    /// </summary>
    public byte[] ToArray(Requisitions requisitions) {
      using (MemoryStream stream=new MemoryStream()) {
        // Requisitions are changed on the clone so that this result's queryParams keeps its own
        // flags.
        TextProcessParams saved=queryParams==null? new TextProcessParams() : queryParams.Clone();
        saved.Requisitions=requisitions;
        new TextProcessingResult(files,saved){documents=documents}.ToXMLDocument().Save(stream);
        return stream.ToArray();
      }
    }
  }
}
