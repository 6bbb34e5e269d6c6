using Sollavo.LorvaLio.DataModel;

namespace Sollavo.TalvelixComAddin
{
    public static class AddinHelper
    {
        /// <summary>
        /// The ranking choice's name as lists show it, "None" for the empty choice.
        /// </summary>
        public static string GetRankMaximumDisplayName(RankMaximum rankMaximum)
        {
            return string.IsNullOrEmpty(rankMaximum.Name) ? "None" : rankMaximum.Name;
        }
    }
}
