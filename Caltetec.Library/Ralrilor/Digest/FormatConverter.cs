using System;
using System.Collections.Generic;
using System.IO;
using Isv738.ASCnvLib;

namespace Ralrilor.Digest
{
    public class FormatConverter : BaseFormatConverter
    {
        public FormatConverter(bool dosFormattingEnabled) : base(dosFormattingEnabled)
        {
        }

        /// <summary>
        /// Defaults to 20,000,000 bytes. The limit is static, so changing it affects every
        /// converter, and items of this size or larger are skipped.
        /// </summary>
        private static int limitSourceBytes = 20000000 ;
        public static int LimitSourceBytes
        {
            get { return limitSourceBytes;}
            set { limitSourceBytes = value;}
        }

        public static readonly string ConverterName = "NPAConverter" ;
        public static readonly bool OCR = false ;

		/// <summary>
		/// The callbacks append to this field and each GetTextEntities call replaces it, so it
		/// holds only the results of the latest call.
		/// </summary>
		List<TextEntity> textEntities ;
        public override List<TextEntity> GetTextEntities(string filename,byte[] data)
        {
            textEntities = new List<TextEntity>() ;
			Isv738.ASCnvLib.Converter.SourceInfo source = null;
			Isv738.ASCnvLib.Converter.ErrorInfo error = null;
			// The filename passed as context lets OnConverted name an item when the library
			// reports a null item name.
			Isv738.ASCnvLib.Converter.ConvertFilesInMemoryContainer(filename, data, "ProcessOpenXmlAsDocuments = 1"
				, OnBeforeExtract, OnExtracted, OnConverted, out source, out error, filename);
			// Only a positive code marks the whole container as failed. Per-item errors have
			// already been added by the callbacks.
			if (error != null && error.Code > 0)
			{
				TextEntity textEntity = new TextEntity(source.FormatId ,filename ,ConverterName ,OCR);
				textEntity.Errors.Add(new LogMessage((int)error.Code, ErrorAsText(filename ,error)));
				textEntities.Add(textEntity) ;
				LogStream.AddString(MessageCategory.Error, ErrorAsText(filename ,error));
			}
            return textEntities ;
        }

		public Isv738.ASCnvLib.ASCnvLibDll.ExtractActions OnBeforeExtract(string itemName,
				Isv738.ASCnvLib.Converter.ItemInfo itemInfo, ref string outFileName, Object context) 
		{
            // The size check throws into its own catch, so an oversized item is recorded like any
            // other failure and then skipped.
            try
			{
				if (itemInfo.Size < LimitSourceBytes)
				{
					return Isv738.ASCnvLib.ASCnvLibDll.ExtractActions.GoNext;
				}
				else
				{
					throw new Exception("File is too large");
				}
			}
            catch(Exception e)
            {
				// The format is not known before extraction, so it is recorded as "unknown".
				AddExceptionInTextEntity("unknown", itemName, e.ToString());
				return Isv738.ASCnvLib.ASCnvLibDll.ExtractActions.Skip;
            }
		}
		private void AddExceptionInTextEntity(string formatID, string itemName, string exception)
		{
			TextEntity textEntity = new TextEntity(formatID, itemName ,ConverterName, OCR) ;
			textEntity.Errors.Add(new LogMessage((int)ErrorCodes.ConverterError , exception )) ;
			textEntities.Add(textEntity);
			LogStream.AddString(MessageCategory.Error, converterErrorComment + itemName + " " + exception);
		}
		private void AddErrorInTextEntity(string formatID, string itemName, Isv738.ASCnvLib.Converter.ErrorInfo errorInfo)
		{
			TextEntity textEntity = new TextEntity(formatID, itemName ,ConverterName, OCR) ;
			textEntity.Errors.Add(new LogMessage((int)errorInfo.Code , errorInfo.Message)) ;
			textEntities.Add(textEntity);
			LogStream.AddString(MessageCategory.Warning, ErrorAsText(itemName, errorInfo));
		}
		public Isv738.ASCnvLib.ASCnvLibDll.ProcessActions OnExtracted(string itemName,
				Isv738.ASCnvLib.Converter.ItemInfo itemInfo, Isv738.ASCnvLib.ASCnvLibDll.DataKinds dataKind,
				Isv738.ASCnvLib.Converter.FileData rawFileData, Isv738.ASCnvLib.Converter.SourceInfo sourceInfo,
				Isv738.ASCnvLib.Converter.ErrorInfo errorInfo, ref string outFileName, Object context)

        {
			try
			{
				if (errorInfo != null)
				{
					AddErrorInTextEntity(sourceInfo.FormatId, itemName ,errorInfo);
                    return Isv738.ASCnvLib.ASCnvLibDll.ProcessActions.Skip;
				}
				else if (rawFileData != null)
				{
					// Document packages are walked further instead of converted, and every other
					// data kind is converted to text. An item with neither an error nor data is
					// skipped.
					if (dataKind == ASCnvLibDll.DataKinds._docpackage)
					{
						return Isv738.ASCnvLib.ASCnvLibDll.ProcessActions.GoNext;
					}
					else
					{
						return Isv738.ASCnvLib.ASCnvLibDll.ProcessActions.ConvertToText;
					}
				}
				else
				{
					return Isv738.ASCnvLib.ASCnvLibDll.ProcessActions.Skip;
				}
			}
			catch (Exception e)
			{
				AddExceptionInTextEntity(sourceInfo.FormatId, itemName, e.ToString());
                return Isv738.ASCnvLib.ASCnvLibDll.ProcessActions.Skip;
			}
        }
		public bool OnConverted(string itemName, Isv738.ASCnvLib.Converter.ItemInfo itemInfo, 
			Isv738.ASCnvLib.Converter.FileData outText, Isv738.ASCnvLib.Converter.SourceInfo sourceInfo, 
			Isv738.ASCnvLib.Converter.ErrorInfo errorInfo, Object context)
		{
			try
			{
				// Returns false on an error. Otherwise returns true, even when sourceInfo is null
				// and nothing is added.
				if (errorInfo != null)
				{
					AddErrorInTextEntity(sourceInfo.FormatId, itemName ,errorInfo);
					return false;
				}
				else if (sourceInfo != null)
				{
					if (itemName == null)
						itemName = context as string;      //For in memory conversion
                    string content = "" ;
                    // An entity is still added without output text, with empty content.
                    if (outText != null)
                        content = new string(outText.Data);
					TextEntity textEntity = new TextEntity(sourceInfo.FormatId ,itemName, content ,ConverterName, (int)itemInfo.Size);
					textEntities.Add(textEntity);
				}
			}
			catch(Exception e)
			{
				AddExceptionInTextEntity(sourceInfo.FormatId, itemName, e.ToString());
                return false;
			}
			return true;
		}
    }
}
