namespace Sollavo.Util.Exceptions
{
    /// <summary>
    /// How the window showing a UserVisibleException is closed.
    /// </summary>
    public enum UserVisibleExceptionType
    {
        none,
        javaScriptCall
    }
}
