/*
 * A tree node for navigation paths. Each node holds a value, a type tag and an ordered list of
 * child paths, and NextPath is just the first child. Out-of-range reads return null and
 * out-of-range removals do nothing. A set beyond the end appends, so SetNextPath(5, p) on an empty
 * node stores p at index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.SqlServer.AddIn;

namespace Devart.DbForge.MSSMS.AddIn
{
	internal class ExplorerNavigationPath : IExplorerNavigationPath
	{
		#region IExplorerNavigationPath implementation
		private List<IExplorerNavigationPath> children = new List<IExplorerNavigationPath>();

		public object PathValue { get; set; }

		public string PathType { get; set; }

		public IExplorerNavigationPath NextPath
		{
			get { return GetNextPath(0); }
			set { SetNextPath(0, value); }
		}

		public int GetPathesCount()
		{
			return children.Count;
		}

		public IExplorerNavigationPath GetNextPath(int index)
		{
			if (children.Count <= index) return null;
			return children[index];
		}

		public void SetNextPath(int index, IExplorerNavigationPath nextPath)
		{
			if (children.Count > index)
			{
				children[index] = nextPath;
			}
			else children.Add(nextPath);
		}

		public void AddNextPath(IExplorerNavigationPath nextPath)
		{
			children.Add(nextPath);
		}

		public void RemoveNextPath(int index)
		{
			if (children.Count > index)
			{
				children.RemoveAt(index);
			}
		}

		public bool IsRegexp { get; set; }

		#endregion
	}
}
