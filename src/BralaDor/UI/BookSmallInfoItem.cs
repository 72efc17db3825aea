namespace BralaDor
{
    /// <summary>Small book card of the book library panel.</summary>
    public class BookSmallInfoItem : ViewItem
    {
    }
}
