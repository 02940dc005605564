/*
 * Groups one route as two IP address strings and a mask.
 */
using System.Net.Sockets;


namespace ConfigAdvisor
{
	public struct Route
	{
		public string ip1;
		public string mask;
		public string ip2;
	}
}
