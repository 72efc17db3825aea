namespace BralaDor
{
    /// <summary>Book card of the book store.</summary>
    public class BookInfoItem : ViewItem
    {
        public BookInfoItem(DataModel data)
        {
            this.data = data;
        }
    }
}
