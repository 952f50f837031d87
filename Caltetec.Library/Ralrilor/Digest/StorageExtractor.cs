/*
 * Splits a container file into DataEntity items: Outlook messages go to MsgExtractor, and anything
 * else goes to ASCnvLib's ConvertFilesInMemoryContainer, which calls OnBeforeExtract, OnExtracted
 * and OnConvertedEmpty for its items. The callbacks share two fields. dataEntities must be created
 * before the library call. OnBeforeExtract sets _nameBeforeExtraction so OnExtracted can name the
 * entity it adds. Every resulting name is then prefixed with the container's name.
 */
using System;
using System.Collections.Generic;
using Ralrilor.Converters;

using System.IO;
using Isv738.ASCnvLib;
using Ralrilor.Common;

namespace Ralrilor.Digest
{
    class StorageExtractor: BaseExtractor
    {

        List<DataEntity> dataEntities;
        public override List<DataEntity> GetDataEntities(string filename, byte[] data)
        {
            if (MsgExtractor.IsMsgOutlook2007(filename, data))
            {
                MsgExtractor me = new MsgExtractor();
                dataEntities = me.GetDataEntities(filename, data);
            }
            else
            {
                dataEntities = new List<DataEntity>();
                Isv738.ASCnvLib.Converter.SourceInfo sourceInfoOut;
                Isv738.ASCnvLib.Converter.ErrorInfo errorInfo = null;
                Isv738.ASCnvLib.Converter.ConvertFilesInMemoryContainer(filename, data, "ProcessOpenXmlAsDocuments = 1",
                    OnBeforeExtract, OnExtracted, OnConvertedEmpty, out sourceInfoOut, out errorInfo, filename);
                // A library error is logged, but entities collected before it are still returned.
                if (errorInfo != null)
                {
                    LogStream.AddString(MessageCategory.Error, ErrorAsText(filename, errorInfo));
                }
            }
            AddArchivePath(filename,dataEntities);
            return dataEntities;
        }

        /// <summary>
        /// Path.Combine returns item.Name alone when it is rooted, and the catch joins with a
        /// backslash when Combine throws; mail.zip with a.doc gives mail.zip\a.doc.
        /// </summary>
        private void AddArchivePath(string name, List<DataEntity> dataEntities)
        {
            if (name == null)
                name = "";
            foreach (DataEntity item in dataEntities)
            {
                try
                {
                    item.Name = Path.Combine(name, item.Name);
                }
                catch
                {
                    item.Name = String.Format("{0}\\{1}", name, item.Name);
                }
            }
        }

        string _nameBeforeExtraction = "";

        public ASCnvLibDll.ExtractActions OnBeforeExtract(string itemName, Isv738.ASCnvLib.Converter.ItemInfo itemInfo, ref string outFileName, object context)
        {
            try
            {
                _nameBeforeExtraction = itemName;
                // Items of 128 MiB (134,217,728 bytes) or more are not extracted; the thrown
                // exception is caught here so the item still gets an error entity.
                if (itemInfo.Size < 128*1024*1024)
                {
                    return ASCnvLibDll.ExtractActions.Extract;
                }
                else
                {
                    throw new Exception("File is too large");
                }
            }
            catch (Exception exc)
            {
                AddExceptionInDataEntity(itemName, exc.ToString());
                return ASCnvLibDll.ExtractActions.Ignore;
            }
        }

        void AddExceptionInDataEntity(string itemName, string exception)
        {
            // Error entities carry no data, only a ConverterError message with the exception text,
            // which includes the stack trace.
            DataEntity dtn = new DataEntity(itemName, null);
            dtn.Errors.Add(new LogMessage((int)ErrorCodes.ConverterError, exception));
            dataEntities.Add(dtn);
            LogStream.AddString(MessageCategory.Error, converterErrorComment + itemName + " " + exception);
            return;
        }

        void AddErrorInDataEntity(string itemName, Isv738.ASCnvLib.Converter.ErrorInfo errorInfo)
        {
            DataEntity dtn = new DataEntity(itemName, null);
            // Uses the library's own code and message, and logs them as a warning rather than an
            // error.
            dtn.Errors.Add(new LogMessage((int)errorInfo.Code, errorInfo.Message));
            dataEntities.Add(dtn);
            LogStream.AddString(MessageCategory.Warning, ErrorAsText(itemName, errorInfo));
            return;
        }
        
        public ASCnvLibDll.ProcessActions OnExtracted(string itemName, Isv738.ASCnvLib.Converter.ItemInfo itemInfo, ASCnvLibDll.DataKinds dataKind, Isv738.ASCnvLib.Converter.FileData rawFileData, Isv738.ASCnvLib.Converter.SourceInfo sourceInfo,
                                               Isv738.ASCnvLib.Converter.ErrorInfo errorInfo, 
                                               ref string outFileName, object context)
        {
            try
            {
                // Errors and accepted items are named by _nameBeforeExtraction rather than
                // itemName; only the catch uses itemName.
                if (errorInfo != null)
                {
                    AddErrorInDataEntity(_nameBeforeExtraction, errorInfo);

                    return ASCnvLibDll.ProcessActions.Ignore;
                }
                if (rawFileData != null)
                {
                    // Only text documents, Word and PowerPoint data and mail messages are kept and
                    // passed on for conversion; other data is skipped, and items without data are
                    // ignored.
                    if (sourceInfo.IsTextDocument | dataKind == ASCnvLibDll.DataKinds.Word
                        | dataKind == ASCnvLibDll.DataKinds.PowerPoint | sourceInfo.IsMailMessage)
                    {
                        DataEntity dtn = new DataEntity(_nameBeforeExtraction, rawFileData.RawData);
                        dataEntities.Add(dtn);
                        return ASCnvLibDll.ProcessActions.Convert;
                    }
                    else
                        return ASCnvLibDll.ProcessActions.Skip;
                }
                return ASCnvLibDll.ProcessActions.Ignore;
            }
            catch (Exception exc)
            {
                AddExceptionInDataEntity(itemName, exc.ToString());
                return ASCnvLibDll.ProcessActions.Ignore;
            }
        }

        public bool OnConvertedEmpty(string itemName, Isv738.ASCnvLib.Converter.ItemInfo itemInfo, Isv738.ASCnvLib.Converter.FileData outText, Isv738.ASCnvLib.Converter.SourceInfo sourceInfo,
                                     Isv738.ASCnvLib.Converter.ErrorInfo errorInfo, object context)
        {
            // Returns false only when the library reports an error for an empty conversion.
            if (errorInfo != null)
                return false;
            return true;
        }
    }
}
