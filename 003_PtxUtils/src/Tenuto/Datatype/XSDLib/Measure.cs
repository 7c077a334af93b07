/*
 * Delegate mapping any object to an int result.
 */
using System;

namespace Tenuto.Datatype.XSDLib
{
	public delegate int Measure( Object o );
}
