/*
 * Runs the Ralrilor.Classifier API end to end. Category trees of sample texts are built from the
 * example folder, taught with the PrTFIDF teacher, classified, saved and reloaded, and compared
 * with the classifier the loader brings from the Morph folder. Categories and text sources are
 * named by NameGuid, an MD5 hash of their slash path, so a test can compute an expected category
 * as NameGuid("/Sport"), and two trees built from one folder name their nodes alike. Best reduces
 * a classification to one category name, preferring depth over weight. Other tests pin down
 * dictionary pruning, tree edits through the list interfaces and merging of per-language
 * classifiers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Ralrilor.Classifier;
using Xunit;

namespace Caltetec.Tests
{
    public class ClassifierTests
    {
        /// <summary>
        /// Neutral English culture used for most teachers and texts; the multilingual test later
        /// replaces its key with a separate CultureInfo built from the same name.
        /// </summary>
        private static readonly CultureInfo En = new CultureInfo("en");

        /// <summary>
        /// Each sentence is made of words typical of one sample category; ProgrammingText must land
        /// in the child Computers/Programming, which works only because Best prefers deeper
        /// categories.
        /// </summary>
        private const string SportText = "The coach said the team played a hard match and the players scored a late goal in the stadium.";
        private const string CookingText = "Bake the cake in the oven with flour, butter and eggs, then serve it with cream.";
        private const string ComputersText = "This laptop has a fast processor, more memory and a large disk and screen.";
        private const string ProgrammingText = "The compiler found an error in the source code of a class method and the function tests.";

        public ClassifierTests()
        {
            // the app's order: morphology first, then the classifier creator takes its languages
            Assert.NotNull(ClassifierLoader.Instance);
        }

        /// <summary>The sample texts the MorphData example teaches the Morph folder's classifiers on</summary>
        private static string SamplesDir(string lang)
        {
            // Walks up from the test output folder until a parent holds examples/MorphData, so the
            // samples are found from any folder below that parent.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "examples", "MorphData")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            // Each subfolder of Categories becomes a category and its .txt files become that
            // category's texts, as AddTexts reads it.
            return Path.Combine(dir, "examples", "MorphData", "Sources", lang, "Categories");
        }

        private static string NameGuid(string path)
        {
            // MD5 gives exactly 16 bytes, the size the Guid byte-array constructor takes, and one
            // path always gives one Guid; this lets the tests name categories and predict the
            // names the classifier returns.
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path))).ToString();
            }
        }

        /// <summary>
        /// Mirrors a folder into the category tree: the folder's texts go into node, and each
        /// subfolder becomes a child category filled by recursion. path is node's slash path from
        /// the root, empty for the root itself, so a Sport folder under the root becomes "/Sport"
        /// and its file a.txt becomes the text source "/Sport/a.txt".
        /// </summary>
        private static void AddTexts(TextBaseCategory node, string dir, CultureInfo lang, string path)
        {
            // The casts below pick which of node's two collections Add goes to: ITextSource for
            // texts, ICategory for child categories.
            foreach (string file in Directory.GetFiles(dir, "*.txt"))
            {
                ((ICollection<ITextSource>)node).Add(new TextSourceLoadOnCreate(path + "/" + Path.GetFileName(file), File.ReadAllText(file), lang));
            }
            foreach (string sub in Directory.GetDirectories(dir))
            {
                string subPath = path + "/" + Path.GetFileName(sub);
                // The child is named after its folder and gets NameGuid of its full path as id,
                // e.g. "/Computers/Programming" for Programming under Computers; it is added to
                // node before its own texts are filled in.
                TextBaseCategoryChild child = new TextBaseCategoryChild(lang, Path.GetFileName(sub), NameGuid(subPath));
                ((ICollection<ICategory>)node).Add(child);
                AddTexts(child, sub, lang, subPath);
            }
        }

        private static TextBaseCategoryRoot TextBase(string lang, string rootName)
        {
            CultureInfo ci = new CultureInfo(lang);
            // The root's id hashes rootName, not a path, so trees built with the same rootName
            // share one root id; the multilingual test needs that to merge the English and German
            // trees and to refuse a tree made with "another root".
            TextBaseCategoryRoot root = new TextBaseCategoryRoot(ci, "Categories", NameGuid(rootName));
            AddTexts(root, SamplesDir(lang), ci, "");
            return root;
        }

        private static IClassifier Learn(IClassifierTeacher teacher, ITextsBase textBase)
        {
            IClassifier classifier;
            // The teacher hands back the new classifier through the out argument and reports
            // problems in the result; any error fails the test before the classifier is used.
            IProcessingResult result = teacher.Learn(textBase, new string[0], out classifier);
            Assert.Empty(result.Errors);
            Assert.NotNull(classifier);
            return classifier;
        }

        /// <summary>Id of the deepest detected category that weighs most</summary>
        private static string Best(ISingleProcessedData data)
        {
            // Keeps only detected categories, sorts them by level in the tree (deepest first) and
            // breaks ties by weight, so a text detected as both Computers and
            // Computers/Programming yields the child. Returns null when nothing is detected, which
            // makes an Assert.Equal against a category id fail.
            IWeightedCategory best = data.WeightedCategories.Where(w => w.IsDetected)
                .OrderByDescending(w => CategoryGeneral.GetLevel(w.Category)).ThenByDescending(w => w.Weight).FirstOrDefault();
            return best == null ? null : best.Category.Name;
        }

        private static IClassifier Reload(IClassifier classifier)
        {
            MemoryStream stream = new MemoryStream();
            classifier.Save(stream);
            // Save leaves the position at the end of what it wrote; rewinding to 0 lets the
            // creator read it from the start.
            stream.Position = 0;
            return PrTFIDFClassifierCreator.Instance.Create(stream);
        }

        [Fact]
        public void TeachClassifySaveLoadClassify()
        {
            // Teaches a fresh classifier on the English samples with the empty root name; it and
            // the loaded classifier are checked against the same ids below.
            IClassifier classifier = Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(En), TextBase("en", ""));
            // the Morph folder beside the tests holds the classifiers the MorphData example taught and saved
            IClassifier loaded = ClassifierLoader.Classifier;
            // Runs the same four English checks on the freshly taught classifier and on the loaded
            // one.
            foreach (IClassifier c in new[] { classifier, loaded })
            {
                Assert.Equal(NameGuid("/Sport"), Best(c.Classificate(SportText)));
                Assert.Equal(NameGuid("/Cooking"), Best(c.Classificate(CookingText)));
                Assert.Equal(NameGuid("/Computers"), Best(c.Classificate(ComputersText)));
                Assert.Equal(NameGuid("/Computers/Programming"), Best(c.Classificate(ProgrammingText)));
            }
            // Only the loaded classifier gets the German and Russian sentences, since the fresh
            // one was taught in English alone; they must map to the same category ids as their
            // English counterparts.
            Assert.Equal(NameGuid("/Cooking"), Best(loaded.Classificate("Den Kuchen mit Mehl, Butter und Eiern im Ofen backen und mit Sahne servieren.")));
            Assert.Equal(NameGuid("/Sport"), Best(loaded.Classificate("Тренер сказал, что игроки команды забили гол в трудном матче.")));
            // The Greek text is in a language the loaded classifier has no model for, and this is
            // reported through ProblemType rather than a category.
            Assert.Equal(ProblemType.UnsupportedLanguage, loaded.Classificate("Η ομάδα κέρδισε τον αγώνα με ένα γκολ στο γήπεδο.").ProblemType);
            // An empty string is reported as EmptyText rather than as a language problem.
            Assert.Equal(ProblemType.EmptyText, loaded.Classificate("").ProblemType);
        }

        [Fact]
        public void SecondLearnOfOneTeacherLeavesTheFirstClassifierAlone()
        {
            // One teacher is used twice to check that a second Learn leaves the classifier
            // returned by the first unchanged.
            IClassifierTeacher teacher = PrTFIDFClassifierCreator.Instance.CreateTeacher(En);
            IClassifier first = Learn(teacher, TextBase("en", ""));
            TextBaseCategoryRoot other = new TextBaseCategoryRoot(En, "Other", NameGuid("other"));
            TextBaseCategoryChild news = new TextBaseCategoryChild(En, "News", NameGuid("/News"));
            ((ICollection<ICategory>)other).Add(news);
            ((ICollection<ITextSource>)news).Add(new TextSourceLoadOnCreate("n1", "election news today, the election minister spoke", En));
            ((ICollection<ITextSource>)news).Add(new TextSourceLoadOnCreate("n2", "news of the election and the minister", En));
            // The second tree teaches only news words; its classifier is discarded, because only
            // the effect on first matters here.
            Learn(teacher, other);

            // The news words never reach first's dictionary: with none of its words known, the
            // text counts as empty, as in the rare-word test.
            Assert.Equal(ProblemType.EmptyText, first.Classificate("election minister").ProblemType);
            // A save and reload of first after the second Learn still gives the sample categories.
            IClassifier loaded = Reload(first);
            Assert.Equal(NameGuid("/Sport"), Best(loaded.Classificate(SportText)));
            Assert.Equal(NameGuid("/Cooking"), Best(loaded.Classificate(CookingText)));
        }

        [Fact]
        public void RareWordsAreDroppedFromTheDictionary()
        {
            IClassifier classifier = Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(En), TextBase("en", ""));
            // "striker" is in one text of Sport only, "stadium" in two
            Assert.Equal(ProblemType.EmptyText, classifier.Classificate("striker").ProblemType);
            // A word found in two texts stays in the dictionary and alone is enough to pick Sport,
            // whereas striker, dropped as rare, leaves its text with no known words and so
            // EmptyText.
            Assert.Equal(NameGuid("/Sport"), Best(classifier.Classificate("stadium")));

            // a small dictionary keeps the lowest threshold: in forty texts a word of two is no rarity
            TextBaseCategoryRoot sky = new TextBaseCategoryRoot(En, "Sky", NameGuid("sky"));
            TextBaseCategoryChild stars = new TextBaseCategoryChild(En, "Stars", NameGuid("/Stars"));
            TextBaseCategoryChild sea = new TextBaseCategoryChild(En, "Sea", NameGuid("/Sea"));
            ((ICollection<ICategory>)sky).Add(stars);
            ((ICollection<ICategory>)sky).Add(sea);
            // The loop makes texts s0 to s39, and only s0 and s1 contain quasar; quasar therefore
            // appears in two texts, the same count as stadium above, within a tree of 42 texts.
            for (int i = 0; i < 40; i++)
            {
                ((ICollection<ITextSource>)stars).Add(new TextSourceLoadOnCreate("s" + i, "The telescope shows a bright " + (i < 2 ? "quasar" : "planet") + " tonight.", En));
            }
            ((ICollection<ITextSource>)sea).Add(new TextSourceLoadOnCreate("w1", "The ship sails on the calm sea.", En));
            ((ICollection<ITextSource>)sea).Add(new TextSourceLoadOnCreate("w2", "The sea is wide and the ship is slow.", En));
            // quasar alone must classify as Stars, which is possible only if the word was kept in
            // this smaller dictionary.
            Assert.Equal(NameGuid("/Stars"), Best(Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(En), sky).Classificate("quasar")));
        }

        [Fact]
        public void CategoryHarvesterSumsTheShareOfAWordInEachText()
        {
            // Each TextHarvester collects the words of one text: here word 1 and word 2 once each,
            // so word 1 has a share of 1/2.
            Ralrilor.Common.TextHarvester first = new Ralrilor.Common.TextHarvester();
            first.Add(1);
            first.Add(2);
            Ralrilor.Common.TextHarvester second = new Ralrilor.Common.TextHarvester();
            // Reading Add's second argument as a count, word 1 and word 3 have 2 each, giving word
            // 1 a share of 2/4; the positive harvester sums 1/2 + 2/4 = 1.0, checked to six
            // decimals.
            second.Add(1, 2);
            second.Add(3, 2);
            Ralrilor.Common.PositiveHarvester positive = new Ralrilor.Common.PositiveHarvester();
            positive.AddPositive(first);
            positive.AddPositive(second);
            Assert.Equal(1.0, positive.GetPositive(1), 6);
        }

        [Fact]
        public void TextSetInPlaceOfAnotherTakesItsCategory()
        {
            // Replacing a text through the category's IList indexer must move membership too: the
            // new text lists the category and the old one no longer does.
            TextBaseCategoryRoot root = new TextBaseCategoryRoot(En, "Other", NameGuid("other"));
            TextBaseCategoryChild category = new TextBaseCategoryChild(En, "News", NameGuid("/News"));
            ((ICollection<ICategory>)root).Add(category);
            ITextSource old = new TextSourceLoadOnCreate("n1", "election news", En);
            ITextSource replacing = new TextSourceLoadOnCreate("n2", "minister news", En);
            ((ICollection<ITextSource>)category).Add(old);
            ((IList<ITextSource>)category)[0] = replacing;
            Assert.Contains(category, replacing.Categories);
            Assert.DoesNotContain(category, old.Categories);

            // set in the root's list, a text leaves its old place in the tree and takes its own
            TextBaseCategoryRoot otherRoot = new TextBaseCategoryRoot(En, "Other", NameGuid("other"));
            TextBaseCategoryChild sport = new TextBaseCategoryChild(En, "Sport", NameGuid("/Sport"));
            ((ICollection<ICategory>)otherRoot).Add(sport);
            ((ICollection<ITextSource>)sport).Add(old);
            ITextSource third = new TextSourceLoadOnCreate("n3", "sport news", En);
            // third already lists sport among its categories before it is set in the root's list,
            // so sport must end with third in old's place, not with both.
            third.Categories.Add(sport);
            ((IList<ITextSource>)otherRoot)[0] = third;
            // The root's list holds the texts of the whole tree, here old under sport, so index 0
            // of otherRoot is old; replacing it there also removes old from sport.
            Assert.Equal(new[] { third }, ((IList<ITextSource>)sport).ToArray());
            Assert.Equal(new[] { third }, ((IList<ITextSource>)otherRoot).ToArray());
        }

        [Fact]
        public void CategoryIsNoChildOfItselfAndAPlainMessageKeepsItsBraces()
        {
            TextBaseCategoryChild news = new TextBaseCategoryChild(En, "News", NameGuid("/News"));
            // Adding a category to its own children throws CouldNotBeChildException instead of
            // making a cycle.
            Assert.Throws<CouldNotBeChildException>(() => ((ICollection<ICategory>)news).Add(news));
            // FormMessage given no arguments returns the text as it stands and does not treat {0}
            // as a placeholder.
            Assert.Equal("Parser failed at {0}.", ProcessingMessage.FormMessage("Parser failed at {0}.").DefaultText);
        }

        [Fact]
        public void MultilingualClassifierMergesTreesOfOneRoot()
        {
            CultureInfo de = new CultureInfo("de");
            // The English classifier and the German tree share the empty root name, so
            // NameGuid("") is the root id of both.
            IClassifier en = Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(En), TextBase("en", ""));
            TextBaseCategoryRoot deBase = TextBase("de", "");
            // Travel and Trains exist only in the German tree; their ids follow the same path
            // scheme AddTexts uses.
            TextBaseCategoryChild travel = new TextBaseCategoryChild(de, "Reisen", NameGuid("/Travel"));
            TextBaseCategoryChild trains = new TextBaseCategoryChild(de, "Bahn", NameGuid("/Travel/Trains"));
            ((ICollection<ICategory>)deBase).Add(travel);
            ((ICollection<ICategory>)travel).Add(trains);
            ((ICollection<ITextSource>)trains).Add(new TextSourceLoadOnCreate("t1", "Der Zug fährt vom Bahnhof ab, der Zug hat Verspätung.", de));
            ((ICollection<ITextSource>)trains).Add(new TextSourceLoadOnCreate("t2", "Am Bahnhof wartet der Zug auf die Reisenden.", de));
            IClassifier deClassifier = Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(de), deBase);

            // Setting per-culture classifiers through the indexer merges their category trees
            // under one root.
            MultilingualClassifier mcl = new MultilingualClassifier("test");
            mcl[En] = en;
            mcl[de] = deClassifier;
            // Collects the name of every category in the merged hierarchy below the root.
            List<string> merged = ((ICollection<ICategory>)CategoryGeneral.Hierarchy(mcl.Categories.Root)).Select(c => c.Name).ToList();
            Assert.Contains(NameGuid("/Travel/Trains"), merged);
            Assert.Contains(NameGuid("/Computers/Programming"), merged);
            // No id appears twice, so a category the two trees share is kept once.
            Assert.Equal(merged.Count, merged.Distinct().Count());
            // The German tree counts six with its two added categories and the English one four,
            // so after the merge the English classifier's own tree has not gained Travel and
            // Trains.
            Assert.Equal(6, CategoryGeneral.Hierarchy(deClassifier.Categories.Root).Count);
            Assert.Equal(4, CategoryGeneral.Hierarchy(en.Categories.Root).Count);

            // Same English samples, but the root id hashes "another root", so this classifier's
            // tree has a different root.
            IClassifier otherRoot = Learn(PrTFIDFClassifierCreator.Instance.CreateTeacher(En), TextBase("en", "another root"));
            // Assigning it to the en key, even through a new CultureInfo object, throws
            // ArgumentException because its root differs from the merged one.
            Assert.Throws<ArgumentException>(() => mcl[new CultureInfo("en")] = otherRoot);
        }
    }
}
