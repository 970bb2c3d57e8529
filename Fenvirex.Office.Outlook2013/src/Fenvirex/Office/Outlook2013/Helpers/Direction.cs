namespace Fenvirex.Office.Outlook2013.Helpers
{
    #region NameSpaces


    #endregion

    /// <summary>
    /// Represents the direction of the item
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Incoming is zero and so is the default for an unset Direction.
        /// </summary>
        Incoming,
        Outgoing
    }
}
