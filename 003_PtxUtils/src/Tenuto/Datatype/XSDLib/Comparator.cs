/*
 * Delegate comparing two objects, yielding an Order value, possibly UNDECIDABLE.
 */
using System;

namespace Tenuto.Datatype.XSDLib
{
	public delegate Order Comparator( Object o1, Object o2 );
}
