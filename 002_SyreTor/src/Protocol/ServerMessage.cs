/*
 * Holds message text with its URI and last-modified time as plain settable properties.
 */
using System;

namespace SyreTor.Protocol
{
	public class ServerMessage
	{
		public ServerMessage ()
		{
		}

		public Uri Uri
		{
			get;
			set;
		}

		public DateTime LastModified
		{
			get;
			set;
		}

		public string Text
		{
			get;
			set;
		}
	}
}
