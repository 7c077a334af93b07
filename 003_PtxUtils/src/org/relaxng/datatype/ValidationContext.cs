/*
 * Lets datatype checks resolve namespace prefixes and look up unparsed entities and notations by
 * name.
 */
using System;

namespace org.relaxng.datatype
{
	
	public interface ValidationContext
	{
		String ResolveNamespacePrefix(String prefix);
		bool IsUnparsedEntity(String entityName);
		bool IsNotation(String notationName);
	}
}
