namespace Sollavo.LorvaLio.DataModel
{
    /// <summary>
    /// A ranking choice, such as "Top By Revenue"; the empty choice has no name.
    /// </summary>
    public class RankMaximum
    {
        public RankMaximum()
        {
        }

        public RankMaximum(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
