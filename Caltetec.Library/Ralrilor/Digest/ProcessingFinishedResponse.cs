/*
 * Carries the outcome of a finished processing session: the resulting documents, the processed
 * file paths and, optionally, the query parameters used. FillXmlElement writes parameters, files
 * and documents as child elements of a given root, and the XmlElement constructor reads the same
 * three parts back. The list-based constructor sets only the documents, so Files and QueryParams
 * stay null on that path.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ralrilor.Digest
{
    public class ProcessingFinishedResponse
    {
        #region VARIABLES & PROPERTIES
        const string warningBigSource = "The source size is too large. Source & structure can not be saved.";

        const string NameElementDocument = "Document";
        
        List<Document> documents;
        public List<Document> Documents
        {
            get { return documents; }
        }

        const string NameElementDocuments = "Documents";
        
        #region FILES
        const string NameElementProcessParams = "DQ";
        const string NameElementFiles = "Files";
        const string NameElementFile = "File";
        List<string> _Files;
        public List<string> Files
        {
            get { return _Files; }
        }
        #endregion

        #region Query
        TextProcessParams _QueryParams;
        public TextProcessParams QueryParams
        {
            get { return _QueryParams; }
        }
        #endregion
        #endregion

        public ProcessingFinishedResponse(List<Document> documents)
        {
            this.documents = documents;
        }

        public ProcessingFinishedResponse(XmlElement root)
        {
            LoadFromXml(root);
        }

        /// <summary>
        /// files must not be null, since FillFilesElement iterates it unconditionally; settings may
        /// be null, in which case no DQ element is written.
        /// </summary>
        public void FillXmlElement(List<string> files, TextProcessParams settings, XmlElement root, Requisitions requisitions)
        {
            if (settings != null)
            {
                XmlElement queryElement = XmlHelper.AppendChild(root, NameElementProcessParams);
                settings.FillXmlElement(queryElement);
            }
            FillFilesElement(root, files);

            XmlElement documentsElement = XmlHelper.AppendChild(root, NameElementDocuments);
            foreach (Document document in Documents)
            {
                // The flags are reset from requisitions for each document, so dropping Source for
                // one empty document does not affect the next.
                Requisitions requests = requisitions;
                XmlElement docElement = XmlHelper.AppendChild(documentsElement, NameElementDocument);

                //Requisitions.Source
                if (String.IsNullOrEmpty(document.Text) && (requests & Requisitions.Source) > 0)            
                {
                    // Subtracting the flag removes just that bit because the check above has
                    // confirmed it is set; for example, Source combined with one other flag leaves
                    // only the other flag. A document with no text is thus written without its
                    // source.
                    requests = (Requisitions)(requests - Requisitions.Source);
                }
                
                document.FillXmlElement(docElement, requests);
            }
        }        

        static void FillFilesElement(XmlElement root, List<string> files)
        {
            XmlElement filesElement = XmlHelper.AppendChild(root, NameElementFiles);
            foreach (string path in files)
            {
                XmlElement pathElement = XmlHelper.AppendChild(filesElement, NameElementFile);
                pathElement.InnerText = path;
            }
        }

        /// <summary>
        /// Documents and Files always end up as lists, empty when their element is missing, and
        /// QueryParams is null when no DQ element exists.
        /// </summary>
        void LoadFromXml(XmlElement root)
        {
            documents = new List<Document>();
            XmlElement documentsElement = root[NameElementDocuments];
            if (documentsElement != null)
            {
                // Matching is by tag name at any depth below Documents.
                foreach (XmlElement documentElement in documentsElement.GetElementsByTagName(NameElementDocument))
                {
                    Document document = new Document(documentElement);
                    documents.Add(document);
                }
            }                        
            LoadQuery(root);
            LoadFiles(root);
        }

        void LoadQuery(XmlElement root)
        {
            XmlElement queryElement = root[NameElementProcessParams];
            if (queryElement != null)
            {
                this._QueryParams = new TextProcessParams(queryElement);
            }
            else
                this._QueryParams = null;
        }

        private void LoadFiles(XmlElement root)
        {
            _Files = new List<string>();
            XmlElement filesElement = root[NameElementFiles];
            if (filesElement != null)
            {
                foreach (XmlElement fileElement in filesElement.GetElementsByTagName(NameElementFile))
                {
                    _Files.Add(fileElement.InnerText);
                }
            }
        }
    }
}
