namespace BralaDor
{
    /// <summary>
    /// A panel of a view (a main tab, a resource part), built by its view and switched with it.
    /// </summary>
    public class ViewPanel : ViewItem
    {
        /// <summary>
        /// Sets the title bar for this panel: clears the title's custom buttons; panels override it
        /// and add theirs.
        /// </summary>
        public virtual void SetTitle()
        {
            ObvaZa.ViewWrapper.Title.ClearCustom();
        }

        /// <summary>
        /// Fills the panel from its data; panels override it and call it when they need it.
        /// </summary>
        protected virtual void InitializeData()
        {
        }
    }
}
