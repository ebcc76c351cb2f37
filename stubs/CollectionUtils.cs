// Stand-in for Newtonsoft.Json's internal CollectionUtils.AddDistinct (the package keeps its own internal): a public helper in the same namespace.
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
	public static class CollectionUtils
	{
		/// <summary>Adds value unless the list already holds an equal one; true when it was added.</summary>
		public static bool AddDistinct<T>(IList<T> list, T value)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}
			if (list.Contains(value))
			{
				return false;
			}
			list.Add(value);
			return true;
		}
	}
}
