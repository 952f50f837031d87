/*
 * Converts one input, and every file nested inside it, into text entities by routing each item to
 * a suitable converter. GetTextEntities wraps the input as a single DataEntity, and ConvertData
 * walks the list in order. Items carrying errors become error entities, and containers are split
 * by StorageExtractor and walked one level deeper. PDFs go to an OCR or vector PDFConverter, TIFFs
 * to a new OCR converter, digest files to DigestConverter, and everything else to FormatConverter.
 * Results collect in the textEntities field, which each call replaces, so one instance serves one
 * call at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Ralrilor.Common;

namespace Ralrilor.Digest
{
    public class RecursiveConverter : BaseFormatConverter
    {
        private List<TextEntity> textEntities;
        private string messageOCRNotEnable = "You have selected option \"OCR only\", but server does not support OCR. You may try to process this data using another convertion scenario.";
        private BaseExtractor extractor = new StorageExtractor();
        /// <summary>
        /// Both shared PDF converters are built with this object and reuse their fixed file paths
        /// for every PDF; the vector one takes its times from Converters as they stand at
        /// construction.
        /// </summary>
        private PDFConverter _OCRPDFConverter = OCRPDFConverter.CreateOcrPdfConverter();
        private PDFConverter _vectorPDFConverter = new XPDFConverter(Converters.WaitingForStartTime,
                                                        Converters.AutoDeletingTime);
        private TextProcessParams.OcrConverterSelectionParams converterSelection;
        private BaseFormatConverter textConverter;

        public RecursiveConverter(TextProcessParams.OcrConverterSelectionParams converterSelection, bool dosFormattingEnabled) : base(dosFormattingEnabled)
        {
            this.converterSelection = converterSelection;
            textConverter = new FormatConverter(dosFormattingEnabled);
        }

        public override List<TextEntity> GetTextEntities(string filename, byte[] data)
        {
            textEntities = new List<TextEntity>();
            List<DataEntity> list = new List<DataEntity>();
            list.Add(new DataEntity(filename, data));
            ConvertData(list);
            return textEntities;
        }

        private void CheckCorrectNames(List<TextEntity> entities)
        {
            foreach (TextEntity e in entities)
            {
                e.Name = NameCorrector.MakeNameCorrectly(e.Name);
            }
        }

        private void ConvertData(List<DataEntity> dataEntities)
        {
            // Allows ten levels. The top list runs at 10 and each container's children run one
            // lower; children reached at 0 are dropped without any entity, so content nested ten
            // containers deep produces nothing.
            ConvertData(dataEntities, 10);
        }

        private void ConvertData(List<DataEntity> dataEntities, int maxRecursion)
        {
            if (maxRecursion <= 0)
            {
                return;
            }

            foreach (DataEntity entity in dataEntities)
            {
                if (entity.HaveErrors())
                {
                    // Null text and pages and size of -1 mark an item that failed before
                    // conversion; its own errors are carried over.
                    TextEntity errorEntity = new TextEntity("", entity.Name, null, FormatConverter.ConverterName, FormatConverter.OCR, -1, -1);
                    errorEntity.Errors.AddRange(entity.Errors);
                    textEntities.Add(errorEntity);
                }
                else if (Formats.IsContainer(entity.Name, entity.Data))
                {
                    // Containers are tested before the format checks, so a container whose bytes
                    // would also pass a later test is split rather than converted.
                    List<DataEntity> entities = extractor.GetDataEntities(entity.Name, entity.Data);
                    ConvertData(entities, maxRecursion - 1);
                }
                else if (Converters.PDFEnable && Formats.IsPDF(entity.Name, entity.Data))
                {
                    PDFConverter converter = CreatePDFConverter();
                    if (converter != null)
                    {
                        TextEntity result = converter.Convert(entity.Name, entity.Data);
                        textEntities.Add(result);
                    }
                    else
                    {
                        // Reached only with OCROnly selected while OCR is off.
                        TextEntity error = new TextEntity(PDFConverter.FormatID, entity.Name, null, "", entity.Data.Length);
                        error.Errors.Add(new LogMessage((int)ErrorCodes.OcrUsedError, messageOCRNotEnable));
                        textEntities.Add(error);
                    }
                }
                else if (Converters.PDFEnable && Converters.OCREnable && Formats.IsTiff(entity.Name, entity.Data) && converterSelection != TextProcessParams.OcrConverterSelectionParams.VectorOnly)
                {
                    // Reached for TIFFs only when PDF and OCR are both on and the selection is not
                    // VectorOnly. Each TIFF gets a new OCR converter built from the folders and
                    // times in Converters.
                    PDFConverter converter = new OCRPDFConverter(Converters.OCRInput, Converters.OCROutput, Converters.OCRError, Converters.WaitingForStartTime, Converters.AutoDeletingTime);
                    TextEntity result = converter.Convert(entity.Name, entity.Data);
                    textEntities.Add(result);
                }
                else if (Formats.IsDIGEST(entity.Name, entity.Data) && DigestConverter.IsDigest(entity.Name, entity.Data))
                {
                    // Reached only when both the extension test and DigestConverter's content
                    // check pass; the cheaper extension test runs first.
                    BaseFormatConverter converter = new DigestConverter(false);
                    textEntities.AddRange(converter.GetTextEntities(entity.Name, entity.Data));
                }
                else
                {
                    List<TextEntity> list = textConverter.GetTextEntities(entity.Name, entity.Data);
                    textEntities.AddRange(list);
                }
            }
        }


        /// <summary>
        /// OCROnly gives the OCR converter, or null when OCR is off. PreferOCR gives the OCR
        /// converter when OCR is enabled and the vector converter otherwise. Any other selection
        /// gives the vector converter.
        /// </summary>
        public PDFConverter CreatePDFConverter()
        {
            if (converterSelection == TextProcessParams.OcrConverterSelectionParams.OCROnly)
            {
                if (Converters.OCREnable)
                {
                    return _OCRPDFConverter;
                }
                else
                {
                    return null;
                }
            }
            else if (converterSelection == TextProcessParams.OcrConverterSelectionParams.PreferOCR)
            {
                if (Converters.OCREnable)
                {
                    return _OCRPDFConverter;
                }
                else
                {
                    return _vectorPDFConverter;
                }
            }
            else
            {
                return _vectorPDFConverter;
            }
        }

        private bool MustOCR()
        {
            return (Converters.OCREnable & (converterSelection == TextProcessParams.OcrConverterSelectionParams.OCROnly | converterSelection == TextProcessParams.OcrConverterSelectionParams.PreferOCR));
        }

        public override void Stop()
        {
            TryStopConverter(_OCRPDFConverter);
            TryStopConverter(_vectorPDFConverter);
        }

        /// <summary>
        /// Exceptions are swallowed so that a failure stopping one converter does not keep the
        /// other from being stopped.
        /// </summary>
        private static void TryStopConverter(PDFConverter converter)
        {
            try
            {
                converter.Stop();
            }
            catch
            {
            }
        }
    }
}
