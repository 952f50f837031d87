using Iveonik.Thesaurus.WebCloud;
using System.Collections.Generic;

namespace Iveonik.Hubble {
    /// <summary>
    /// Delegate to proceed search event
    /// </summary>
    public delegate void SearchEventHandler(object sender, SearchEventArgs args);
    /// <summary>
    /// Selects which source a search runs against.
    /// </summary>
    public enum SearchSource { Web, MyPC }
    /// <summary>
    /// Passed as Operation to ProceedSearchRequest to say whether a lexeme is being added to or
    /// removed from the query lexeme list.
    /// </summary>
    public enum SearchOperation { lexemeAdd, lexemeDel }

    /// <summary>
    /// Contains required functions to search anythings from specified source
    /// </summary>
    public interface ISearch {
        /// <summary>
        /// Fires when query changed
        /// </summary>
        event SearchEventHandler SearchRequestChanged;

        /// <summary>
        /// Изменение запроса
        /// </summary>
        /// <param name="Sender">Из какого само-контрола вызывается операция</param>
        /// <param name="Query">SearcData.CurrentNavigationData.Query</param>
        /// <param name="QueryLexems">Входит в SearcData глобально из-за конфликтности слов</param>
        /// <param name="Operation">Что нужно делать</param>
        void ProceedSearchRequest(object Sender, string Query, List<QueryLexeme> QueryLexems, SearchOperation Operation);
    }
}
