/*
 * Checks that StrokeFitResults.BestFit picks the entry with the highest result score, and that the
 * entry added first wins a tie.
 */
using Fenbera.Applications.DrawAnywhere.StrokeFits;
using Xunit;

namespace DrawAnywhere.Tests
{
    public class StrokeFitResultsTests
    {
        [Fact]
        public void BestFitIsTheHighestScore()
        {
            StrokeFitResult ellipse = new StrokeFitResult { result = 1 };
            StrokeFitResults results = new StrokeFitResults { new StrokeFitResult { result = 0 }, ellipse, new StrokeFitResult { result = 0.5 } };

            // Assert.Same checks reference identity, so another entry with the same score would
            // not pass.
            Assert.Same(ellipse, results.BestFit());
        }

        [Fact]
        public void BestFitOfATieIsTheEarliestAdded()
        {
            StrokeFitResult line = new StrokeFitResult { result = 1 };
            StrokeFitResults results = new StrokeFitResults { line, new StrokeFitResult { result = 1 }, new StrokeFitResult { result = 0 } };

            Assert.Same(line, results.BestFit());
        }
    }
}
