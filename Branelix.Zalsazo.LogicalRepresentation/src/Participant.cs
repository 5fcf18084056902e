/*
 * Models clients as a firm id plus client code, and groups of them with an id, name, description
 * and client list. Client is fixed after construction; in ClientGroup only Id can be reassigned,
 * and GroupClients refers to the very list the caller passed in.
 */
using System.Collections.Generic;

namespace Branelix.Zalsazo.LogicalRepresentation
{
	public class Client
	{
		public string FirmId { get; private set; }
		public string ClientCode { get; private set; }

		public Client(string firmId, string clientCode)
		{
			FirmId = firmId;
			ClientCode = clientCode;
		}
	}

	public class ClientGroup
	{
		public string Id { get; set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		public IList<Client> GroupClients { get; private set; }

		public ClientGroup(string id, string name, string desc, IList<Client> clients)
		{
			Id = id;
			Name = name;
			Description = desc;
			GroupClients = clients;
		}
	}
}
