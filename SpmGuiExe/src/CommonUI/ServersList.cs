/*
 * Keeps SQL server names paired by position with a user name, stored under the "SqlServers"
 * registry key as a count in the unnamed value plus "Server{i}" and "User{i}" entries. Load
 * appends stored pairs, skipping blank names and names already present. SetPair moves a pair to
 * the front, and Save rewrites the entries from index 0. Server matching throughout trims and
 * ignores case.
 */
using System;
using SpmEngine;

namespace CommonUI
{
	class ServersList
	{
		/// <summary>
		/// Parallel to users: users[i] belongs to servers[i], so every insert or removal touches
		/// both at the same index.
		/// </summary>
		SpmEngine.StringCollection servers;
		SpmEngine.StringCollection users;

		public ServersList()
		{
			servers = new StringCollection();
			users = new StringCollection();
		}

		public System.Collections.IList Servers
		{
			get
			{
				return servers;
			}
		}

		public System.Collections.IList Users
		{
			get
			{
				return users;
			}
		}

		public int Count
		{
			get
			{
				return servers.Count;
			}
		}

		public void Load()
		{
			using (RegistryWork reg = new RegistryWork("SqlServers"))
			{
				int count = reg.GetInt(String.Empty, 0);
				for (int i = 0; i < count; i++)
				{
					string server = reg.GetString("Server" + i, String.Empty);
					// A duplicate found by IndexOf is skipped together with its user, so the first
					// stored pair for a server wins.
					if (server.Trim().Length > 0 && (IndexOf(server) < 0))
					{
						servers.Add(server);
						string user = reg.GetString("User" + i, String.Empty);
						users.Add(user);
					}
				}
			}
		}

		public void Save()
		{
			using (RegistryWork reg = new RegistryWork("SqlServers"))
			{
				int count = 0;
				for (int i = 0; i < servers.Count; i++)
				{
					if (servers[i] != null)
					{
						// Saved names are trimmed and lowercased, and blank ones are dropped with
						// later entries renumbered: [" A ", "", "b"] saves Server0="a" and
						// Server1="b" with a count of 2.
						string val = servers[i].Trim().ToLower();
						if (val.Length > 0)
						{
							reg.SetValue("Server" + count.ToString(), val);
							reg.SetValue("User" + count.ToString(), users[i]);
							count++;
						}
					}
				}
				// Writes the number of entries written, so skipped blank entries do not count.
				reg.SetValue(String.Empty, count);
			}
		}

		public void SetPair(string server, string user)
		{
			if ((server != null) && (user != null))
			{
				int i = IndexOf(server);
				if (i >= 0)
				{
					servers.RemoveAt( i );
					users.RemoveAt( i );
				}

				// Inserting at index 0 keeps the most recently set pair first; an entry matching
				// in any case is replaced, not duplicated.
				servers.Insert( 0, server );
				users.Insert( 0, user );
			}
		}

		public string GetUserForServer( string server )
		{
			server = server.Trim().ToLower();
			for (int i = 0; i < servers.Count; i++)
			{
				if (servers[i].Trim().ToLower() == server)
                {
					return users[i];
				}
			}
			// An empty string, not null, when no server matches.
			return String.Empty;
		} // GetUserForServer

		private int IndexOf( string value )
		{
			string serverL = value.Trim().ToLower();
			for (int i = 0; i < servers.Count; i++)
			{
				if (servers[i].Trim().ToLower() == serverL)
					return i;
			}
			return -1;
		} // IndexOf
	}
}
