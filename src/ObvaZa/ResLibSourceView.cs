/*
 * Base for resource-library source views: subclasses override OnDataChange and SearchSource and
 * use onSourceUpdate for string arrays.
 */
using UnityEngine;
using UnityEngine.Events;
using BralaDor;

namespace ObvaZa
{
	public class ResLibSourceView : ViewItem
	{
		public UnityAction<string[]> onSourceUpdate;

		public ResLibSourceView()
		{
		}

		public virtual void OnDataChange()
		{
			
		}

		public virtual void SearchSource(string name)
		{
		}
	}
}
