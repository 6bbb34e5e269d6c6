/*
 * Declares the handler signature for an asynchronous completion: a sender object and
 * AsyncCompletedEventArgs.
 */
namespace Mono.Mailing
{
    using System.ComponentModel;
    public delegate void SendCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
