/*
 * Requires implementers to expose read-only proxy user and domain strings.
 */
namespace Sollavo.TorreVex
{
    public interface IProxyHelper
    {
        string ProxyUser { get; }
        string ProxyDomain { get; }		
    }
}
