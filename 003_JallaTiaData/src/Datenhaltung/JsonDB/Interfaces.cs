/*
 * Contracts for stored objects: a primary key string, and hooks that run before serializing and
 * after deserializing.
 */
using System.Net.Http;

namespace JallaTia.Data.Datenhaltung.JsonDB
{
	public interface iDORRENIXPrimärschlüssel
	{
		string Primärschlüssel { get; }
	}

	public interface Before_Json_SerializeObject
	{
		void Before_SerializeObject();
	}
	public interface After_Json_DeserializeObject
	{
		void After_DeserializeObject();
	}
}
