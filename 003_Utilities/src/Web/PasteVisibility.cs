namespace Utilities.Web
{
    /// <summary>
    /// Pastebin paste type
    /// </summary>
    public enum PasteVisibility
    {
        /// <summary>
        /// These numeric values are sent as api_paste_private, so they must stay 0, 1 and 2.
        /// </summary>
        Public = 0,
        Unlisted =1,
        Private = 2
    }
}
