/*
 * Supplies one fixed user name and password as a NetworkCredential for any host, port and
 * authentication type asked for.
 */
using System;
using System.Net;
namespace Mono.Mailing
{

	internal class CCredentialsByHost : ICredentialsByHost
	{
		string userName;
		string password;
		public CCredentialsByHost (string userName, String password)
		{
			this.userName = userName;
			this.password = password;
		}
		public NetworkCredential GetCredential (String host, int port, String authenticationType)
		{
			return new NetworkCredential(userName, password);
		}
	}

}
