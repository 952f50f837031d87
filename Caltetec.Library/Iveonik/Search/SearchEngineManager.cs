using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using Ralrilor.Common;
using System.Globalization;

namespace Iveonik.Search
{
    /// <summary>
    /// Object that represent search result
    /// </summary>
    [Serializable]
    public class TextSearchResultType
    {
        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("abstract")]
        public string Summary { get; set; }
        [XmlElement("url")]
        public string Url { get; set; }
        [XmlElement("clickUrl")]
        public string ClickUrl { get; set; }
        [XmlElement("date")]
        public string Date { get; set; }
        [XmlElement("size")]
        public string Size { get; set; }
        [XmlElement("cachedUrl")]
        public string CacheUrl { get; set; }
        /// <summary>
        /// DefaultValue matches the field initializer, so XmlSerializer omits idDoc when it is -1
        /// and a missing element still reads back as -1.
        /// </summary>
        [XmlElement("idDoc")]
        [System.ComponentModel.DefaultValue(-1)]
        public int IdDoc = -1;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to deserialize results.
        /// </summary>
        public TextSearchResultType() { }
        /// <summary>
        /// Result of searching query
        /// </summary>
        /// <param name="title">Result title</param>
        /// <param name="summary">Result summary</param>
        /// <param name="url">Original url</param>
        /// <param name="clickUrl">URL to open result</param>
        public TextSearchResultType(string title, string summary, string url, string clickUrl)
        {
            Title = title; Summary = summary; Url = url; ClickUrl = clickUrl;
        }
        /// <summary>
        /// Result of searching query
        /// </summary>
        /// <param name="title">Result title</param>
        /// <param name="summary">Result summary</param>
        /// <param name="url">Original url</param>
        /// <param name="clickUrl">URL to open result</param>
        /// <param name="date">Result last update date</param>
        /// <param name="size">Result size</param>
        /// <param name="cacheUrl">File path</param>
        public TextSearchResultType(string title, string summary, string url, string clickUrl, string date, string size, string cacheUrl)
        {
            Title = title; Summary = summary; Url = url; ClickUrl = clickUrl; Date = date; Size = size; CacheUrl = cacheUrl;
        }
    }

    /// <summary>
    /// Provides convenient way to manage search engines
    /// </summary>
    public class SearchEngineManager
    {
        /// <summary>
        /// Parse assemblies and find all available engines in specified folder
        /// </summary>
        /// <param name="pathToEngines">Path to the folder with assemblies</param>
        /// <param name="enginesExtension">Assembly extension (.dll for example)</param>
        /// <returns>List of available search engines</returns>
        public static List<ISearchEngine> FindEngines(string pathToEngines, string enginesExtension)
        {
            // The extension is appended after "*.", so pass it without a leading dot: "dll" gives
            // "*.dll". Exceptions from a missing or unreadable folder propagate, because this call
            // is outside the try.
            string[] engines = System.IO.Directory.GetFiles(pathToEngines, "*." + enginesExtension);
            List<ISearchEngine> returnValue = new List<ISearchEngine>();

            foreach (string engine in engines)
            {
                // Each file gets its own try, so one bad file is logged and skipped without
                // stopping the scan of the rest.
                try
                {
                    Assembly searchEngine = Assembly.LoadFile(engine);
                    // GetTypes or CreateInstance can throw partway through an assembly. Engines
                    // already added from that file stay in the list, and its remaining types are
                    // skipped.
                    foreach (Type t in searchEngine.GetTypes())
                    {
                        // The interface is matched by its full name, so the string must follow any
                        // rename or namespace change of ISearchEngine.
                        Type interf = t.GetInterface("Iveonik.Search.ISearchEngine");

                        if (interf != null)
                        {
                            // CreateInstance needs a public parameterless constructor. Abstract
                            // implementations throw here and land in the catch.
                            returnValue.Add(Activator.CreateInstance(t) as ISearchEngine);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Ralrilor.Common.LoggerBase.Instance.AddRecord(ex);
                }
            }

            return returnValue;
        }
    }
    
    /// <summary>
    /// Base interface for all search engines
    /// </summary>
    public interface ISearchEngine
    {
        /// <summary>
        /// Returns specified engine name
        /// </summary>
        /// <returns>Search engine name</returns>
        string GetEngineName();
        
        /// <summary>
        /// Search engine query
        /// </summary>
        /// <param name="query">Search query</param>
        /// <param name="maxAnswers">Maximum amount of answers on query request</param>
        /// <param name="firstAnswer">First available anser from the server</param>
        /// <param name="totalResults">Total amount of results</param>
        /// <returns>Search engine results</returns>
        List<TextSearchResultType> TextSearch(string query, CultureInfo lang, uint maxAnswers, uint firstAnswer, out uint totalResults);
        /// <summary>
        /// Gets some known terms from the query and search results
        /// </summary>
        /// <param name="query">user search query</param>
        /// <param name="searchResults">requested TextSearchResultType by the query</param>
        /// <returns>Extracted term in a string format</returns>
        string[] GetExtractedTerms(string query, List<TextSearchResultType> searchResults);
    }
}
