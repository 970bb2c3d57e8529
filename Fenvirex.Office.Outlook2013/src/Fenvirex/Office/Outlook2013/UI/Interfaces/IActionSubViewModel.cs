/*
 * Internal contract exposing only a parameterless Show method.
 */
namespace Fenvirex.Office.Outlook2013.UI.Interfaces
{
    #region NameSpaces


    #endregion

    interface IActionSubViewModel
    {
        void Show();
    }
}
