/*
 * Declares a handler signature taking a sender object and plain EventArgs.
 */
namespace Sollavo.TorreVex.Controls
{
    using System;
    public delegate void ShowHideButtonClickedEventHandler(object sender, EventArgs e);
}
