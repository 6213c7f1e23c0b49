using System.Collections.Generic;
namespace Fenbera.Applications.DrawAnywhere.StrokeFits
{
    public class StrokeFitResults : List<StrokeFitResult>
    {
        /// <summary>
        /// The result with the highest score; on a tie the earliest added wins.
        /// </summary>
        public StrokeFitResult BestFit()
        {
            StrokeFitResult best = this[0];
            foreach (StrokeFitResult fitResult in this)
            {
                if (fitResult.result > best.result)
                    best = fitResult;
            }
            return best;
        }
    }
}
