/*
 * Extension that replaces Guid.Empty with a newly generated Guid.
 */
using System;

namespace Branelix.Auxiliary
{
	public static class GuidHelper
	{
		public static Guid GiveOrNew1(this Guid value)
		{
			if(Guid.Empty==value) return Guid.NewGuid();
			else return value;
		}

	}
}
