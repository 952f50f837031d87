/*
 * Covers the keyword-cloud code. QueryParser turns query text into lexemes, HubbleCloudCalculator
 * weighs the keywords of document metadata against them, and LanguageClasterizer groups the result
 * by language; two quantizers and a nonuniform grid are checked on small inputs. All data is built
 * in memory, and Query and Documents supply the query and the three-document set the cloud tests
 * share.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Iveonik.Algorithm;
using Ralrilor.Algorithm;
using Iveonik.Parsing;
using Iveonik.Thesaurus.HubbleCloud;
using Iveonik.Thesaurus.QueryRules;
using Iveonik.Thesaurus.WebCloud;
using Xunit;

namespace Caltetec.Tests
{
    public class CloudTests
    {
        /// <summary>
        /// No service-word delegates are passed, so every word of the text becomes a query lexeme.
        /// </summary>
        private static List<QueryLexeme> Query(string text)
        {
            return new QueryParser(new IsServiceDelegate[0]).Parse(text);
        }

        private static List<DocumentMeta> Documents()
        {
            // Two documents relate to york: the first names it and repeats market, the second has
            // it only inside the keyword "new york"; the garden document shares nothing with
            // either.
            return new List<DocumentMeta>
            {
                new DocumentMeta(new[] { "york", "market", "market", "stock exchange" }, "en"),
                new DocumentMeta(new[] { "new york", "city" }, "en"),
                new DocumentMeta(new[] { "garden", "flower" }, "en"),
            };
        }

        [Fact]
        public void CloudOfQueryWeighsCoOccurringKeywordsFirst()
        {
            // 10 is the most related words the result may hold, as the cut to 1 in the next test
            // shows.
            HubbleCloudCalculator.Result result = new HubbleCloudCalculator().CalculateMeta(Query("york"), Documents(), 10);
            List<string> related = result.Related.Select(l => l.Word).ToList();
            // market occurs twice beside york, more than any other keyword, so it leads with the
            // top weight of 1.0; every other weight lies above 0 and at most 1.
            Assert.Equal("market", related[0]);
            Assert.Equal(1.0, result.Related[0].Info.Weight);
            // city is expected even though its only document holds york inside "new york", so a
            // query word matches inside a multi-word keyword.
            Assert.Contains("city", related);
            Assert.Contains("stock exchange", related);
            Assert.DoesNotContain("garden", related);
            Assert.True(result.Related.All(l => l.Info.Weight > 0 && l.Info.Weight <= 1));
            // Links join the query lexeme to the words found with it, and Query holds that one
            // lexeme flagged IsQuery.
            Assert.Contains(result.Links, l => l.First.Word == "york" && l.Second.Word == "market");
            Assert.True(result.Query.Single().Info.IsQuery);
        }

        [Fact]
        public void UnrelatedQueryGivesNoRelatedWordsAndCountIsCut()
        {
            // A query word that appears in no document gives no related words at all.
            Assert.Empty(new HubbleCloudCalculator().CalculateMeta(Query("zebra"), Documents(), 10).Related);
            Assert.Single(new HubbleCloudCalculator().CalculateMeta(Query("york"), Documents(), 1).Related);
        }

        [Fact]
        public void LanguageClasterizerGroupsWordsByLanguage()
        {
            List<DocumentMeta> docs = new List<DocumentMeta>
            {
                new DocumentMeta(new[] { "house", "garden" }, "en"),
                new DocumentMeta(new[] { "haus", "garten" }, "de"),
            };
            // An empty query still yields the documents' keywords, which the clusterizer splits by
            // each document's language: two clusters, with the German words together.
            HubbleCloudCalculator.Result result = new HubbleCloudCalculator().CalculateMeta(new List<QueryLexeme>(), docs, 10);
            var clusters = new LanguageClasterizer().Clusterize(result).Clusters;
            Assert.Equal(2, clusters.Count);
            Assert.Contains(clusters, c => c.Members.Any(m => m.Word == "haus") && c.Members.All(m => m.Info.Language.Name == "de"));
        }

        [Fact]
        public void QueryParserFindsWordsAndQuotedPhrasesWithPlaces()
        {
            string text = "new \"stock exchange\" AND york";
            // The delegate marks AND as a service word, so it is left out; the quoted phrase
            // becomes one lexeme of two parts.
            List<QueryLexeme> query = new QueryParser(new IsServiceDelegate[] { w => w == "AND" }).Parse(text);
            Assert.Equal(new[] { "new", "stock exchange", "york" }, query.Select(q => q.Word).ToArray());
            Assert.Equal(2, query[1].CountParts);
            // QueryEntry spans the phrase together with its quotes in the original text, at Start
            // 4 with Length 16; york is found at 25 with length 4.
            Assert.Equal("\"stock exchange\"", text.Substring(query[1].QueryEntry.Start, query[1].QueryEntry.Length));
            Assert.Equal("york", text.Substring(query[2].QueryEntry.Start, query[2].QueryEntry.Length));
        }

        [Fact]
        public void QuantizersSplitWeightsIntoClasses()
        {
            double[] weights = { 1, 1, 1, 9, 9 };
            SmallQuantizer small = new SmallQuantizer(5);
            // With two classes the three 1s fall in class 0 and the two 9s in class 1; MX[0] is
            // 1.0, the value shared by every member of class 0.
            small.Quantize(weights, 2);
            Assert.Equal(new ushort[] { 0, 0, 0, 1, 1 }, small.Body);
            Assert.Equal(1.0, small.MX[0]);
            // Body follows the input length, so an empty input leaves it empty.
            small.Quantize(new double[0], 2);
            Assert.Empty(small.Body);
            FlexQuantizer flex = new FlexQuantizer(10);
            // Three classes for three pairs of near values: 1 and 2, 10 and 11, 20 and 21.
            flex.Quantize(new double[] { 1, 2, 10, 11, 20, 21 }, 3);
            Assert.Equal(new ushort[] { 0, 0, 1, 1, 2, 2 }, flex.Body);
        }

        [Fact]
        public void GridReturnsFreeRectanglesAroundPlacedOnes()
        {
            NonuniformGridDouble grid = new NonuniformGridDouble(4, 0, 10, 0, 10);
            // One square sits in the middle of a 10 by 10 area; each free rectangle is printed as
            // MinX MaxX MinY MaxY and sorted, so the order the grid returns them in does not
            // matter.
            grid.AddRectangle(4, 6, 4, 6);
            List<NonuniformGridDouble.GridRectangle> free = grid.GetEmptyRectangles();
            // The four largest free rectangles are the full-width strips below and above the
            // square and the full-height strips to its left and right; they overlap at the
            // corners.
            Assert.Equal(new[] { "0 10 0 4", "0 10 6 10", "0 4 0 10", "6 10 0 10" },
                free.Select(r => string.Format("{0} {1} {2} {3}", r.MinX, r.MaxX, r.MinY, r.MaxY)).OrderBy(r => r).ToArray());
            // GridSize(10, 4) asks for width 10 and height 4, which the two full-width strips
            // meet.
            List<NonuniformGridDouble.GridRectangle> fitting = grid.GetEmptyRectangles(new NonuniformGridDouble.GridSize(10, 4));
            Assert.All(fitting, r => Assert.True(r.Width >= 10 && r.Height >= 4));
            Assert.NotEmpty(fitting);

            // with one line left, a rectangle that may need two is refused and the grid stays whole
            NonuniformGridDouble small = new NonuniformGridDouble(1, 0, 10, 0, 10);
            small.AddRectangle(0, 5, 0, 5);
            Assert.Throws<NonuniformGridDouble.GridIsFullException>(() => small.AddRectangle(6, 8, 6, 8));
            // After the refused add the X lines are still only 0, 5 and 10, without the 6 and 8
            // the second rectangle needed.
            Assert.Equal(new double[] { 0, 5, 10 }, small.GridX);
        }
    }
}
