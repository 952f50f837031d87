using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ralrilor.Classifier;
using Ralrilor.Digest;
using Ralrilor.NaturalTextParsing;

namespace Caltetec.MorphData
{
    /// <summary>
    /// Example of the NLP libraries: writes the language data of the Morph folder from plain texts.
    /// Sources/xx/ holds one language (xx is its two-letter code): alphabet.txt (its letters),
    /// stopwords.txt (one word a line) and text.txt (a sample of the language).
    /// For each language it writes xx.qwa (language detection), xx.swt (stop words) and
    /// xx.wft (frequencies of base forms, as the morphology plug-ins of the Morph folder give them).
    /// Sources/xx/Categories/ holds categorized sample texts (a folder a category, *.txt its texts):
    /// the TF-IDF classifier taught on them is written as xx.tclassifier.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: MorphData.exe <sources folder> <Morph folder>");
                return 1;
            }
            string sources = args[0];
            string morph = Path.GetFullPath(args[1]);

            MorphoLoader.Instance.AppendFrom(morph);
            foreach (string dir in Directory.GetDirectories(sources))
            {
                CultureInfo language = new AdvancedCultureInfo(Path.GetFileName(dir));
                string name = Path.Combine(morph, LanguagesUtilites.LanguageToXmlString(language));
                string text = File.ReadAllText(Path.Combine(dir, "text.txt"));

                WriteQwa(language, File.ReadAllText(Path.Combine(dir, "alphabet.txt")), text, name + ".qwa");
                new StopWordsTable(language, ReadLines(Path.Combine(dir, "stopwords.txt"))).Store(name + ".swt");
                WriteFrequencies(language, text, name + ".wft");
                if (Directory.Exists(Path.Combine(dir, "Categories")))
                    TeachClassifier(language, Path.Combine(dir, "Categories"), ReadLines(Path.Combine(dir, "stopwords.txt")),
                        Path.Combine(morph, language.TwoLetterISOLanguageName + MultilingualClassifierCreator.ClassifierExtension));
                Console.WriteLine("{0}: {1}.qwa, .swt, .wft", language.Name, name);
            }
            return 0;
        }

        static void WriteQwa(CultureInfo language, string alphabet, string text, string file)
        {
            QwaHolder holder = new QwaHolder(language.TwoLetterISOLanguageName);
            holder.Symbols = alphabet.Trim().ToUpperInvariant();
            holder.Words.AddRange(Qwa.LeaveBestStrings(Qwa.TextToWords(text), Qwa.LeaveBestWordsNumber));
            holder.Store(file);
        }

        static void WriteFrequencies(CultureInfo language, string text, string file)
        {
            AbstractMorphoEngine engine = MorphoLoader.Instance.GetBetterFor(language);
            FrequencyTable table = new FrequencyTable();
            table.Language = language;
            int count = 0;
            foreach (string word in Qwa.TextToWords(text))
            {
                string baseForm = engine.GetBaseForm(word);
                float old;
                table.Words.TryGetValue(baseForm, out old);
                table.Words[baseForm] = old + 1;
                count++;
            }
            foreach (string baseForm in new List<string>(table.Words.Keys))
                table.Words[baseForm] /= count;
            table.Save(file);
        }

        static void TeachClassifier(CultureInfo language, string categories, IEnumerable<string> stopWords, string file)
        {
            // all languages share the category ids (from the folder paths), as MultilingualClassifier merges their trees;
            // the folder names are the default (invariant) captions that the agregator reads
            TextBaseCategoryRoot root = new TextBaseCategoryRoot(CultureInfo.InvariantCulture, "Categories", NameGuid(""));
            AddTexts(root, categories, language, "");
            IClassifier classifier;
            IProcessingResult result = PrTFIDFClassifierCreator.Instance.CreateTeacher(language).Learn(root, stopWords, out classifier);
            if (classifier == null)
                throw new InvalidOperationException(result.Errors.Count > 0 ? result.Errors[0].DefaultText : "Learning failed");
            using (FileStream stream = File.Create(file))
                classifier.Save(stream);
        }

        static void AddTexts(TextBaseCategory category, string dir, CultureInfo language, string path)
        {
            foreach (string textFile in Directory.GetFiles(dir, "*.txt"))
                ((ICollection<Ralrilor.Classifier.ITextSource>)category).Add(new TextSourceLoadOnCreate(path + "/" + Path.GetFileName(textFile), File.ReadAllText(textFile), language));
            foreach (string sub in Directory.GetDirectories(dir))
            {
                string subPath = path + "/" + Path.GetFileName(sub);
                TextBaseCategoryChild child = new TextBaseCategoryChild(CultureInfo.InvariantCulture, Path.GetFileName(sub), NameGuid(subPath));
                ((ICollection<ICategory>)category).Add(child);
                AddTexts(child, sub, language, subPath);
            }
        }

        static string NameGuid(string path)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))).ToString();
        }

        static IEnumerable<string> ReadLines(string file)
        {
            List<string> result = new List<string>();
            foreach (string line in File.ReadAllLines(file))
                if (line.Trim().Length > 0)
                    result.Add(line.Trim());
            return result;
        }
    }
}
