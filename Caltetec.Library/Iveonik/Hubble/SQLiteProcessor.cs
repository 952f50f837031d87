using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using System.Globalization;
using System.Threading;
using Ralrilor;
using Ralrilor.Common;
using Ralrilor.Digest;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Class for SQLite data storage processing.
    /// </summary>
    internal class SQLiteProcessor
    {
        /// <summary>
        /// Stays null until the first read of Instance, which creates the object and with it the
        /// database connection.
        /// </summary>
        private static SQLiteProcessor _instance = null;
        private static readonly object padlock = new object();

        public static SQLiteProcessor Instance
        {
            get
            {
                // The lock is taken on every access, not just the first, so concurrent first calls
                // still construct only one processor and open only one connection.
                lock (padlock)
                {
                    if (_instance == null)
                        _instance = new SQLiteProcessor();

                    return _instance;
                }
            }
        }

        private SQLiteProcessor()
        {
            ConnectAndOpenDatabase();
            CreateTables();
            SetSynchronizationMode(System.Data.SQLite.SynchronizationModes.Off);
            SetJournalMode(SQLiteJournalModeEnum.Persist);
        }

        #region Public

        /// <summary>
        /// Add data to database from one file.
        /// </summary>
        /// <param name="URI"></param>
        /// <param name="document"></param>
        public void AddDataToDB(string URI, AbstractDocumentAgregator document)
        {
            // The row's hash and uri columns are taken from document.MetaInformation.StorageUri
            // inside InsertData, and that method also links the document's categories.
            InsertData(document);
        }

        /// <summary>
        /// Opdate data in database from one file.
        /// </summary>
        /// <param name="URI"></param>
        /// <param name="document"></param>
        public void UpdateDataInDB(string URI, AbstractDocumentAgregator document)
        {
            // UpdateData finds the row to change by looking up the ID of
            // document.MetaInformation.StorageUri.
            UpdateData(ConvertUri2Hash(URI), document);
        }

        /// <summary>
        /// Return MetaInformation data by DB URI.
        /// </summary>
        /// <param name="dbUri"></param>
        /// <returns></returns>
        public MetaInformation GetMetaDatabyDbUri(string dbUri)
        {
            MetaInformation metaInformation = null;
            // The hash narrows the candidate rows; the loop below keeps only the row whose Uri
            // equals dbUri exactly, because several URIs may share one hash. If none matches, the
            // result is null.
            string condition = string.Format("hash={0}", ConvertUri2Hash(dbUri));
            string[] fields = new string[] { "CreationTime", "LastWriteTime", "Size", "Uri", "DisplayUri" };
            using (SQLiteDataReader reader = GetSqlReader(SelectSql("Doc", fields, condition)))
            {
                while (reader.Read())
                {
                    MetaInformation metaTemp = new MetaInformation();
                    // Reader indexes 0 to 4 follow the order of the fields array above; SQLite
                    // matches these column names to the lowercase table columns without regard to
                    // case.
                    metaTemp.CreationTime = reader.GetDateTime(0);
                    metaTemp.LastWriteTime = reader.GetDateTime(1);
                    metaTemp.Size = reader.GetString(2);
                    metaTemp.StorageUri = reader.GetString(3);
                    metaTemp.DisplayUri = reader.GetString(4);
                    if (metaTemp.StorageUri.Equals(dbUri))
                    {
                        metaInformation = metaTemp;
                        break;
                    }
                }
                reader.Close();
            }

            return metaInformation;
        }

        /// <summary>
        /// Builds one aggregator for each stored row whose URI appears in uriList and attaches that
        /// pair's score. URIs with no row are left out, results come in reader order rather than
        /// input order, and a URI listed twice yields two aggregators.
        /// </summary>
        public List<AbstractDocumentAgregator> GetDocumentAgregatorFromDB(IEnumerable<KeyValuePair<string, float>> uriList)
        {
            List<AbstractDocumentAgregator> documentAgregators = new List<AbstractDocumentAgregator>();
            DataTable documentDataTable = GetDocumentDataTable(GetHash2UriDict(uriList));
            foreach (DataRow row in documentDataTable.Rows)
            {
                // Each row triggers its own queries: one to resolve the document ID and one per
                // linked category name.
                List<string> categories = FillCategories(DocIDfromURI((string)row["URI"]));
                MetaInformation metaInformation = GetMetaDataFromDocRow(row);
                TextProcessingResult textResult = null;

                // If the stored digest cannot be parsed, an empty TextProcessingResult replaces
                // it. A ThreadAbortException is excluded from this fallback.
                try
                {
                    textResult = new TextProcessingResult((string)row["Digest"]);
                }
                catch (ThreadAbortException)
                {
                }
                catch
                {
                    textResult = new TextProcessingResult();
                }

                // The stored culture is used only when the digest holds at least one document. For
                // example, when the parse falls back to an empty result, Documents.Count is 0 and
                // InvariantCulture is chosen whatever the row says.
                CultureInfo culture = (textResult == null || textResult.Documents.Count < 1) ? CultureInfo.InvariantCulture : new CultureInfo((string)row["Culture"]);
                // The Score column is typed float in CreateDocDataTable, so this cast unboxes the
                // score taken from the caller's pair.
                float score = (float)row["Score"];
                documentAgregators.Add(new SingleDocumentAgregator(textResult, categories, culture, metaInformation, score));
            }
            return documentAgregators;
        }

        /// <summary>
        /// Delete.
        /// </summary>
        /// <param name="URI"></param>
        public void Delete(string URI)
        {
            // Category links are removed first, while the ID can still be resolved. Once the Doc
            // row is gone, DocIDfromURI returns 0. Each statement resolves the ID separately and
            // runs in its own transaction.
            DeleteDocCategories(DocIDfromURI(URI));
            ExecuteSqlQuery(string.Format("DELETE FROM Doc WHERE ID={0}", DocIDfromURI(URI)));
        }
        #endregion

        /// <summary>
        /// Connection to db and open it
        /// </summary>
        private void ConnectAndOpenDatabase()
        {
            // Reopens the database at IOSync.DataBasePath. The result replaces the shared sql_con
            // used by every other method.
            sql_con = new SQLiteConnection("Data Source=" + IOSync.DataBasePath + ";Pooling=true");
            sql_con.Open();
        }

        /// <summary>
        /// Create the tables of the statements when the database is new
        /// </summary>
        private void CreateTables()
        {
            // Because ID is declared INTEGER PRIMARY KEY, it aliases the SQLite rowid and is
            // assigned automatically when NULL is inserted. The column order here must match the
            // parameter order in InsertData, which inserts without a column list.
            ExecuteSqlNonQuery("CREATE TABLE IF NOT EXISTS Doc (ID INTEGER PRIMARY KEY, hash INTEGER, uri TEXT, creationTime DATETIME, lastWriteTime DATETIME, size TEXT, culture TEXT, digest BLOB, DisplayUri TEXT, Source TEXT)");
            // Supports the hash lookups that every URI search starts with.
            ExecuteSqlNonQuery("CREATE INDEX IF NOT EXISTS Doc_hash ON Doc (hash)");
            // Category names are unique, so a name maps to at most one ID.
            ExecuteSqlNonQuery("CREATE TABLE IF NOT EXISTS Cat (ID INTEGER PRIMARY KEY, Cat TEXT UNIQUE)");
            ExecuteSqlNonQuery("CREATE TABLE IF NOT EXISTS Doc_Cat (Doc INTEGER, Cat INTEGER)");
        }

        /// <summary>
        /// Called after a retry loop exhausts its attempts. Errors while closing are ignored so
        /// that a new connection is always attempted.
        /// </summary>
        private void ReconnectDatabase()
        {
            try
            {
                sql_con.Close();
                sql_con.Dispose();
            }
            catch
            {
            }

            ConnectAndOpenDatabase();
        }

        /// <summary>
        /// Return byte array for database.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private byte[] GetDocData(string text)
        {
            // Digests are stored as the UTF-8 bytes of their XML text; readers decode them with
            // UTF8.GetString.
            return System.Text.Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Update document
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="document"></param>
        private void UpdateData(int hash, AbstractDocumentAgregator document)
        {
            // Serves both as column names and as parameter names, giving
            // "CreationTime=@CreationTime,...,Source=@Source". The @-names added below must match
            // it.
            string[] fields = { "CreationTime", "LastWriteTime", "Size", "Culture", "Digest", "Source" };

            // The WHERE clause uses the ID looked up from StorageUri; if that URI has no row, the
            // ID is 0.
            using (SQLiteCommand command = new SQLiteCommand(UpdateSql("Doc", string.Format("ID={0}", DocIDfromURI(document.MetaInformation.StorageUri)), fields, fields), sql_con))
            {
                command.Parameters.Add("@CreationTime", DbType.DateTime).Value = document.MetaInformation.CreationTime;
                command.Parameters.Add("@LastWriteTime", DbType.DateTime).Value = document.MetaInformation.LastWriteTime;
                command.Parameters.Add("@Size", DbType.String).Value = document.MetaInformation.Size;
                command.Parameters.Add("@Culture", DbType.String).Value = document.Culture.ToString();
                command.Parameters.Add("@Digest", DbType.Binary).Value = GetDocData(document.Document.ToXMLString());
                // Source is always written as an empty string.
                command.Parameters.Add("@Source", DbType.String).Value = string.Empty;
                this.RepeateSqlExecution(command);
            }
            // Category links are rewritten after the row update, which resolves the ID a second
            // time.
            UpdateDocCategories(document.Categories, DocIDfromURI(document.MetaInformation.StorageUri));
        }

        /// <summary>
        /// Insert document to db.
        /// </summary>
        /// <param name="document"></param>
        private void InsertData(AbstractDocumentAgregator document)
        {
            // Lists all ten Doc columns in table order, because InsertSql builds "insert into Doc
            // values(@ID,...,@Source)" with no column list.
            string[] values = { "ID", "hash", "uri", "creationTime", "lastWriteTime", "size", "culture", "digest", "DisplayUri", "Source" };
            using (SQLiteCommand command = new SQLiteCommand(InsertSql("Doc", values), sql_con))
            {
                // A null value binds NULL, so SQLite assigns the next row ID.
                command.Parameters.Add("@ID", DbType.Int64).Value = null;
                command.Parameters.Add("@hash", DbType.Int64).Value = ConvertUri2Hash(document.MetaInformation.StorageUri);
                command.Parameters.Add("@uri", DbType.String).Value = document.MetaInformation.StorageUri;
                command.Parameters.Add("@creationTime", DbType.DateTime).Value = document.MetaInformation.CreationTime;
                command.Parameters.Add("@lastWriteTime", DbType.DateTime).Value = document.MetaInformation.LastWriteTime;
                command.Parameters.Add("@size", DbType.String).Value = document.MetaInformation.Size;
                command.Parameters.Add("@culture", DbType.String).Value = document.Culture.ToString();
                command.Parameters.Add("@digest", DbType.Binary).Value = GetDocData(document.Document.ToXMLString());
                command.Parameters.Add("@DisplayUri", DbType.String).Value = document.MetaInformation.DisplayUri;
                command.Parameters.Add("@Source", DbType.String).Value = string.Empty;
                this.RepeateSqlExecution(command);
            }
            // Runs only after the insert has committed, because linking categories needs the new
            // row's ID, which is found by URI.
            TryRememberCategory(document.MetaInformation.StorageUri, document.Categories);
        }

        private string PreprocessValues(string[] values, string prefix)
        {
            StringBuilder returnValue = new StringBuilder();
            for (int i = 0; i < values.Length - 1; i++)
            {
                returnValue.Append(string.Format("{0}{1},", prefix, values[i]));
            }
            returnValue.Append(string.Format("{0}{1}", prefix, values[values.Length - 1]));
            return returnValue.ToString();
        }

        private string PreprocessFieldsValues(string[] fields, string[] values, string prefix)
        {
            if (fields.Length != values.Length)
                throw new Exception("Count fields and values must be equal");
            StringBuilder returnValue = new StringBuilder();
            for (int i = 0; i < fields.Length - 1; i++)
            {
                returnValue.Append(string.Format("{0}={1}{2},", fields[i], prefix, values[i]));
            }
            returnValue.Append(string.Format("{0}={1}{2}", fields[fields.Length - 1], prefix, values[fields.Length - 1]));
            return returnValue.ToString();
        }

        private string SelectSql(string tableName)
        {
            // SQLite accepts "*from" without a space. The table name is inserted as text.
            return string.Format("select *from {0};", tableName);
        }

        private string SelectSql(string tableName, string[] fields)
        {
            return string.Format("select {0} from {1};", PreprocessValues(fields, string.Empty), tableName);
        }

        private string SelectSql(string tableName, string[] fields, string condition)
        {
            // Field names and the condition are pasted into the SQL verbatim. Any values inside
            // the condition are already formatted by the caller.
            return string.Format("select {0} from {1} where {2};", PreprocessValues(fields, string.Empty), tableName, condition);
        }

        private string SelectSql(string tableName, string condition)
        {
            return string.Format("select *from {0} where {1};", tableName, condition);
        }

        private string InsertSql(string tableName, string[] values)
        {
            // Produces a parameter placeholder for each value name, in the given order; callers
            // must add parameters with the same names.
            return string.Format("insert into {0} values({1});", tableName, PreprocessValues(values, "@"));
        }

        private string UpdateSql(string tableName, string[] fields, string[] values)
        {
            return string.Format("update {0} set {1};", tableName, PreprocessFieldsValues(fields, values, "@"));
        }

        private string UpdateSql(string tableName, string condition, string[] fields, string[] values)
        {
            // The condition is appended verbatim, so callers format the ID directly into it.
            return string.Format("update {0} set {1} where {2};", tableName, PreprocessFieldsValues(fields, values, "@"), condition);
        }

        /// <summary>
        /// Repeate execution sql command if getting the error.
        /// </summary>
        /// <param name="sql_cmd"></param>
        private void RepeateSqlExecution(SQLiteCommand sql_cmd)
        {
            // CommandTimeout is in seconds.
            sql_cmd.CommandTimeout = 500;
            SQLiteException lastMessageException = null;
            // Makes up to 20 attempts, each in a serializable transaction that is committed on
            // success. The sleep grows by 5 ms per failure (0, 5, ..., 95), so a full run waits
            // about 950 ms in total.
            for (int i = 0; i < _countTryingSqlCommand; i++)
                try
                {
                    using (var transaction = sql_con.BeginTransaction(IsolationLevel.Serializable))
                    {
                        sql_cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    return;
                }
                catch (SQLiteException e)
                {
                    Thread.Sleep(5 * i);
                    // Only the exception from the last attempt is kept as the inner exception.
                    if (i == _countTryingSqlCommand - 1)
                        lastMessageException = e;
                }

            // After every attempt has failed, the shared connection is replaced before the
            // exception is thrown.
            ReconnectDatabase();
            throw new Exception("RepeateSqlExecution timeout", lastMessageException);
        }

        /// <summary>
        /// Repeate execution reader sql command if getting the error.
        /// </summary>
        /// <param name="sql_cmd"></param>
        /// <returns></returns>
        private SQLiteDataReader RepeateSqlReaderExecution(SQLiteCommand sql_cmd)
        {
            // Unlike RepeateSqlExecution, this runs without a transaction and retries only while
            // starting the reader; failures during later Read calls are not retried.
            sql_cmd.CommandTimeout = 500;
            SQLiteException lastMessageException = null;

            int i;
            for (i = 0; i < _countTryingSqlCommand; i++)
                try
                {
                    // The reader is returned open; the caller must dispose it, as every shown
                    // caller does with using.
                    return sql_cmd.ExecuteReader();
                }
                catch (SQLiteException e)
                {
                    Thread.Sleep(5 * i);
                    if (i == _countTryingSqlCommand - 1)
                        lastMessageException = e;
                }

            ReconnectDatabase();
            throw new Exception("RepeateSqlReaderExecution timeout", lastMessageException);
        }

        private StringBuilder GetDocDigestByDocId(int docId)
        {
            StringBuilder docDigest = new StringBuilder();
            // An ID of 0 means no document, so an empty builder is returned without a query; a
            // missing row also yields an empty builder.
            if (docId != 0)
            {
                string sql = SelectSql("Doc", new string[] { "Digest" }, string.Format("ID={0}", docId));
                using (SQLiteDataReader reader = GetSqlReader(sql))
                {
                    docDigest = reader.Read() ? new StringBuilder(System.Text.Encoding.UTF8.GetString((byte[])reader.GetValue(0))) : new StringBuilder();
                    reader.Close();
                }
            }
            return docDigest;
        }

        private string GetCultureByDocId(int docId)
        {
            string culture = string.Empty;
            // An ID of 0 skips the query, and a missing row leaves the result empty.
            if (docId != 0)
            {
                string sql = SelectSql("Doc", new string[] { "Culture" }, string.Format("ID={0}", docId));
                using (SQLiteDataReader reader = GetSqlReader(sql))
                {
                    culture = reader.Read() ? reader.GetString(0) : string.Empty;
                    reader.Close();
                }
            }
            return culture;

        }

        private void URIsFromDocIDList(string category, List<int> docIds, List<string> URIs)
        {
            string sql;
            // Runs one query per ID and adds the URI only when a Doc row exists, so the output
            // keeps the order of docIds minus any missing rows.
            foreach (int docId in docIds)
            {
                sql = SelectSql("Doc", new string[] { "Uri" }, string.Format("ID=\"{0}\"", docId));

                using (SQLiteDataReader reader = GetSqlReader(sql))
                {
                    if (reader.Read())
                    {
                        URIs.Add(reader.GetString(0));
                    }
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Возвращает список идентификаторов документов(DocList), входящих в заданную категорию. 
        /// Типовая последовательность преобразований: имя(категории) -> идентификатор(Категории) -> список (DocList).
        /// Идентификаторов документов категории возвращает.
        /// </summary>
        /// <param name="categoryName">Имя категории.</param>
        /// <returns></returns>
        private List<int> GetCategoryDocIDList(string categoryName)
        {
            //Найдем по имени идентификатор категории
            int categoryID = CategoryNameToID(categoryName);
            // An unknown category name resolves to ID 0 in CategoryNameToID.
            List<int> documentsList = new List<int>(); // пустой список документов
            // Идентификатор категории можно и не найти, например, если мы его тут придумдаем наобум.
            string sql = SelectSql("Doc_Cat", new string[] { "Doc" }, string.Format("Cat=\"{0}\"", categoryID));

            using (SQLiteDataReader reader = GetSqlReader(sql))
            {
                while (reader.Read())
                {
                    // Each row of Doc_Cat contributes one ID, so a document linked to the category
                    // twice appears twice.
                    documentsList.Add(reader.GetInt32(0));
                }
                reader.Close();
            }
            return documentsList;
        }

        /// <summary>
        /// Использует SqlCommand для выполнения sql запроса без чтения результата.
        /// </summary>
        /// <param name="sql">Запрос.</param>
        private void ExecuteSqlNonQuery(string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, sql_con))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Возвращает Reader для чтения результатов запроса sql.      
        /// !Требуется наличие .Dispose ()!
        /// </summary>
        /// <param name="sql">Запрос.</param>
        /// <returns></returns>
        private SQLiteDataReader GetSqlReader(string sql)
        {
            // Routes the read through the retry loop; the returned reader must be disposed by the
            // caller.
            using (SQLiteCommand command = new SQLiteCommand(sql, sql_con))
            {
                return RepeateSqlReaderExecution(command);
            }
        }

        /// <summary>
        /// Использует SqlCommand для выполнения sql запроса без чтения результата.
        /// </summary>
        /// <param name="sql">Запрос.</param>
        private void ExecuteSqlQuery(string sql)
        {
            // Despite the name, it reads no result: it runs the statement through the retrying,
            // transactional write path.
            using (SQLiteCommand command = new SQLiteCommand(sql, sql_con))
            {
                RepeateSqlExecution(command);
            }
        }

        private void RunSql(List<string> sqlQueries)
        {
            // Each query is committed separately, so a failure partway leaves the earlier queries
            // applied.
            foreach (string sqlQuery in sqlQueries)
            {
                ExecuteSqlQuery(sqlQuery);
            }
        }

        private void SetJournalMode(SQLiteJournalModeEnum mode)
        {
            ExecuteSqlNonQuery(string.Format("PRAGMA journal_mode = {0}", mode));
        }

        private void SetSynchronizationMode(SynchronizationModes mode)
        {
            ExecuteSqlNonQuery(string.Format("PRAGMA synchronous = {0}", mode));
        }

        /// <summary>
        /// Хэш от полного пути файла.
        /// </summary>
        /// <param name="URI"></param>
        /// <returns></returns>
        private int ConvertUri2Hash(string URI)
        {
            // This int is what the hash column stores and searches on. Equal values do not imply
            // equal URIs, so callers compare the full URI afterwards.
            return Hashes.GetHash(URI);
        }

        /// <summary>
        /// Возвращает идентификатор документа по заданому полному файловому пути.    
        /// </summary>
        /// <param name="URI">Селектор.</param>
        /// <returns></returns>
        private int DocIDfromURI(string URI)
        {
            // Returns 0 for a null or empty URI or when no row matches; every caller treats 0 as
            // not found. The single string "ID, URI" expands to "select ID, URI from Doc where
            // hash=N;".
            int docId = 0;
            if (URI != null && URI != string.Empty)
            {
                string sql = SelectSql("Doc", new string[] { "ID, URI" }, string.Format("hash={0}", ConvertUri2Hash(URI)));
                using (SQLiteDataReader reader = GetSqlReader(sql))
                {
                    // возможна коллизия
                    while (reader.Read())
                    {
                        // Rows that share the hash but not the URI are skipped; if several rows
                        // carry the same URI, the last one read wins.
                        if (URI.Equals(reader.GetString(1)))
                        {
                            docId = reader.GetInt32(0);
                        }
                    }
                    reader.Close();
                }
            }

            return docId;
        }

        private MetaInformation GetMetaDataFromDocRow(DataRow docRow)
        {
            // A null row yields null metadata, not an empty object.
            MetaInformation metaInformation = null;
            if (docRow != null)
            {
                metaInformation = new MetaInformation();
                // The DataTable finds "URI", "DisplayUri" and the other names here without regard
                // to case, so these match the columns created in CreateDocDataTable.
                metaInformation.StorageUri = (string)docRow["URI"];
                metaInformation.DisplayUri = (string)docRow["DisplayUri"];
                metaInformation.CreationTime = (DateTime)docRow["CreationTime"];
                metaInformation.LastWriteTime = (DateTime)docRow["LastWriteTime"];
                metaInformation.Size = (string)docRow["Size"];
            }
            return metaInformation;
        }

        /// <summary>
        /// Groups the pairs by URI hash so that colliding URIs share one key. For example, two URIs
        /// with hash 42 give the entry 42 -&gt; [pair1, pair2]; duplicates of the same URI are
        /// kept.
        /// </summary>
        private Dictionary<int, List<KeyValuePair<string, float>>> GetHash2UriDict(IEnumerable<KeyValuePair<string, float>> uriList)
        {
            Dictionary<int, List<KeyValuePair<string, float>>> hash2UriDict = new Dictionary<int, List<KeyValuePair<string, float>>>();
            foreach (KeyValuePair<string, float> valuePair in uriList)
            {
                int hash = ConvertUri2Hash(valuePair.Key);
                if (hash2UriDict.ContainsKey(hash))
                    hash2UriDict[hash].Add(valuePair);
                else
                {
                    List<KeyValuePair<string, float>> keyValuePairList = new List<KeyValuePair<string, float>>();
                    keyValuePairList.Add(valuePair);
                    hash2UriDict.Add(hash, keyValuePairList);
                }
            }
            return hash2UriDict;
        }

        private string GetHashStringFromList(List<int> hashList)
        {
            // The argument is only an initial capacity; the builder grows as needed.
            StringBuilder hashStringBuilder = new StringBuilder(hashList.Count);
            foreach (int hash in hashList)
            {
                // Produces a comma-separated list such as "3,-17,42" for the SQL IN clause; an
                // empty list gives an empty string.
                if (hashStringBuilder.Length != 0)
                    hashStringBuilder.Append(",");
                hashStringBuilder.Append(hash);
            }
            return hashStringBuilder.ToString();
        }

        /// <summary>
        /// Holds rows as GetDocumentDataTable fills them. Digest is stored as decoded text rather
        /// than bytes, and Score carries the caller's value rather than a database column.
        /// </summary>
        private DataTable CreateDocDataTable()
        {
            DataTable documents = new DataTable();
            documents.Columns.Add("Hash");
            documents.Columns.Add("URI");
            documents.Columns.Add("CreationTime", typeof(DateTime));
            documents.Columns.Add("LastWriteTime", typeof(DateTime));
            documents.Columns.Add("Size");
            documents.Columns.Add("Culture");
            documents.Columns.Add("Digest");
            documents.Columns.Add("DisplayUri");
            documents.Columns.Add("Score", typeof(float));
            return documents;
        }

        /// <summary>
        /// Fetches every candidate row in one IN query, then keeps only the rows whose URI exactly
        /// matches a requested one.
        /// </summary>
        private DataTable GetDocumentDataTable(Dictionary<int, List<KeyValuePair<string, float>>> hash2UriDict)
        {
            DataTable documents = CreateDocDataTable();

            // вызов SQL запроса с IN оператором при Count() > 1 000 может быть неэффективен, поэтому при необходимости, можно скорректировать алгоритм. 
            string sql = string.Format("select ID, hash, uri, creationTime, lastWriteTime, size, culture, digest, DisplayUri from doc where hash in ({0})", GetHashStringFromList(hash2UriDict.Keys.ToList()));

            using (SQLiteDataReader reader = GetSqlReader(sql))
            {
                while (reader.Read())
                {
                    // The dictionary lookup always succeeds, because the query selects only hashes
                    // that are keys. The inner loop filters out rows that merely share a hash.
                    int hash = reader.GetInt32(1);
                    string uri = reader.GetString(2);
                    foreach (KeyValuePair<string, float> valuePair in hash2UriDict[hash])
                    {
                        if (valuePair.Key == uri)
                        {
                            DataRow dataRow = documents.NewRow();
                            dataRow["hash"] = hash;
                            dataRow["uri"] = uri;
                            dataRow["creationTime"] = reader.GetDateTime(3);
                            dataRow["lastWriteTime"] = reader.GetDateTime(4);
                            dataRow["size"] = reader.GetString(5);
                            dataRow["culture"] = reader.GetString(6);
                            // Reverses GetDocData, turning the stored UTF-8 bytes back into XML
                            // text.
                            dataRow["digest"] = System.Text.Encoding.UTF8.GetString((byte[])reader.GetValue(7));
                            dataRow["DisplayUri"] = reader.GetString(8);
                            dataRow["Score"] = valuePair.Value;
                            documents.Rows.Add(dataRow);
                        }

                    }
                }
                reader.Close();
            }
            return documents;
        }

        private void DeleteDocCategories(int document)
        {
            // The ID is pasted into the SQL; an ID of 0 deletes links stored under 0.
            ExecuteSqlQuery(string.Format("DELETE FROM Doc_Cat WHERE Doc={0}", document));
        }

        /// <summary>
        /// Возвращает идентификатор категории (Cat) по заданному имени (Name).    
        /// </summary>
        /// <param name="category">Name</param>
        /// <returns></returns>
        private int CategoryNameToID(string category)
        {
            // Stays 0 when no category has this name. The name is bound as a parameter, so any
            // text is matched literally.
            int catId = 0;

            string sql = SelectSql("Cat", new string[] { "ID" }, "Cat=@category");
            using (SQLiteCommand command = new SQLiteCommand(sql, sql_con))
            {
                command.Parameters.Add("@category", DbType.String).Value = category;
                using (SQLiteDataReader reader = RepeateSqlReaderExecution(command))
                {
                    if (reader.Read())
                        catId = reader.GetInt32(0);
                    reader.Close();
                }
            }
            return catId;
        }

        private void TryRememberCategory(string DbUri, List<string> Categories)
        {
            // Needs the Doc row to exist already, since the ID is resolved from the URI.
            UpdateDocCategories(Categories, DocIDfromURI(DbUri));
        }

        private List<string> FillCategories(int documentID)
        {
            List<string> categoriesDocument = new List<string>();
            // An ID of 0 yields an empty list without querying.
            if (documentID != 0)
                categoriesDocument.AddRange(GetDocumentCategories(documentID));
            return categoriesDocument;
        }

        private List<string> GetDocumentCategories(int DocID)
        {
            List<string> Categories = new List<string>();

            // The stack and Insert(0) together keep the order in which Doc_Cat rows were read. For
            // example, with links 3 then 7 read, 7 is popped into [n7], then 3 is inserted in
            // front, giving [n3, n7]. IDs with no Cat row are skipped.
            Stack<int> catStack = new Stack<int>();
            string sql = SelectSql("Doc_Cat", new string[] { "Cat" }, string.Format("Doc=\"{0}\"", DocID));
            using (SQLiteDataReader reader = GetSqlReader(sql))
            {
                while (reader.Read())
                    catStack.Push(reader.GetInt32(0));
                reader.Close();
            }
            while (catStack.Count > 0)
            {
                using (SQLiteDataReader reader = GetSqlReader(SelectSql("Cat", new string[] { "Cat" }, string.Format("ID={0}", catStack.Pop()))))
                {
                    if (reader.Read())
                        Categories.Insert(0, reader.GetString(0));
                    reader.Close();
                }
            }
            return Categories;
        }

        /// <summary>
        /// Replaces the document's links: old links are deleted, each missing name is added to Cat,
        /// then one link row is inserted per name. For a new name, CategoryNameToID runs twice, and
        /// the second call returns the ID that SQLite just assigned. A name repeated in Categories
        /// produces repeated links. Every statement commits separately.
        /// </summary>
        private void UpdateDocCategories(List<string> Categories, int document)
        {
            DeleteDocCategories(document);
            foreach (string category in Categories)
            {
                if (CategoryNameToID(category) == 0)
                {
                    using (SQLiteCommand command = new SQLiteCommand(InsertSql("Cat", new string[] { "ID", "Cat" }), sql_con))
                    {
                        command.Parameters.Add("@ID", DbType.Int64).Value = null;
                        command.Parameters.Add("@Cat", DbType.String).Value = category;
                        RepeateSqlExecution(command);
                    }
                }
                ExecuteSqlQuery(string.Format("INSERT INTO Doc_Cat VALUES({0},{1})", document, CategoryNameToID(category)));
            }
        }

        /// <summary>
        /// Обертка для получения списка файлов
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public List<string> GetCategoryURIs(string category)
        {
            List<string> URIs = new List<string>();
            // Resolves the category name to an ID, reads its document IDs, and then looks up each
            // URI.
            URIsFromDocIDList(category, GetCategoryDocIDList(category), URIs);
            return URIs;
        }

        /// <summary>
        /// The URIs of the documents that begin with the prefix.
        /// </summary>
        public List<string> GetURIsByPrefix(string prefix)
        {
            List<string> URIs = new List<string>();
            // Compares the first length(prefix) characters of Uri with prefix under SQLite's
            // default case-sensitive collation. For example, prefix "C:\a" of length 4 matches
            // "C:\a\b.txt" but not "c:\a\b.txt"; an empty prefix matches every row.
            string sql = SelectSql("Doc", new string[] { "Uri" }, "substr(Uri, 1, length(@prefix)) = @prefix");
            using (SQLiteCommand command = new SQLiteCommand(sql, sql_con))
            {
                command.Parameters.Add("@prefix", DbType.String).Value = prefix;
                using (SQLiteDataReader reader = RepeateSqlReaderExecution(command))
                {
                    while (reader.Read())
                        URIs.Add(reader.GetString(0));
                    reader.Close();
                }
            }
            return URIs;
        }

        /// <summary>
        /// The only connection, shared by every query in this class; ReconnectDatabase replaces it.
        /// </summary>
        private SQLiteConnection sql_con;
        /// <summary>
        /// The number of attempts made by both retry loops before the connection is reset and an
        /// exception is thrown.
        /// </summary>
        private const int _countTryingSqlCommand = 20;
    }
}
