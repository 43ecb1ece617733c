namespace SomeoneLikeMe
{
    /// <summary>
    /// A country or city with the number of users of each gender who selected it.
    /// </summary>
    public class PlaceWithNumOfPersonsByGender
    {
        public string PlaceName { get; set; }
        public int NumOfStraightF { get; set; }
        public int NumOfStraightM { get; set; }
        public int NumOfGayF { get; set; }
        public int NumOfGayM { get; set; }
        public int NumOfTrance { get; set; }
    }
}
