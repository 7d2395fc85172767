/*
 * A TreeView that builds its nodes from a flat list of items with parent ids. It keeps a
 * dictionary from id to node, so lookups by id need no tree search. Each node carries its item in
 * Tag and its id as text in Name, which the other methods cast and parse back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace EvveRo.CustomControls
{
	public class TreeViewFast : TreeView
	{

		/// <summary>
		/// Filled only by LoadItems.
		/// </summary>
		private readonly Dictionary<int, TreeNode> _treeNodes = new Dictionary<int, TreeNode>();


        public void LoadItems<T>(IEnumerable<T> items, 
			                    Func<T, int> getId, 
			                    Func<T, int?> getParentId, 
								Func<T, string> getDisplayName)
		{
		
		    Nodes.Clear();
			_treeNodes.Clear(); 

			// The first pass creates every node so that parents can be found in the second pass
			// whatever the item order; a repeated id makes Add throw.
			foreach (var item in items)
			{
				int id = getId(item);
				var displayName = getDisplayName(item);

				var node = new TreeNode
				{
					Name = id.ToString(),
					Text = displayName,
					Tag = item
				};
				_treeNodes.Add(getId(item), node);
			}

			foreach (var id in _treeNodes.Keys)
			{
				var node = GetNode(id);
				var item = (T)node.Tag;
				int? parentId = getParentId(item);
				// A parent id that is not among the items makes GetNode throw
				// KeyNotFoundException.
				if (parentId.HasValue)
					GetNode(parentId.Value).Nodes.Add(node);
				else
					Nodes.Add(node);
			}

		}

		public IQueryable<T> GetItems<T>() => _treeNodes.Values.Select(x => (T)x.Tag).AsQueryable();

		public TreeNode GetNode(int id)
		{
			return _treeNodes[id];
		}

		public T GetItem<T>(int id)
		{
			return (T)GetNode(id).Tag;
		}

		public T GetParent<T>(int id) where T : class
		{
			if (GetNode(id).Parent != null)
				return (T)GetNode(id).Parent.Tag;

			return null;
		}

		/// <summary>
        ///  Get Childs - SubFolders 
        ///  Exemple of use : List&lt;Folder&gt; Folders  =  treeView.GetDescendants&lt;Folder&gt;(idfolder)
		/// </summary>

		public List<T> GetDescendants<T>(int id, int? deepLimit = null)
		{
			var childs = GetNode(id).Nodes.GetEnumerator();
			var result = new List<T>();

			// A null limit means no depth limit; 1 returns direct children only, 2 adds
			// grandchildren, and 0 or less returns an empty list. Results come depth-first, with
			// each child followed by its own descendants.
			if (deepLimit > 0 || deepLimit == null)
				while (childs.MoveNext())
				{
					var nodeChild = (TreeNode)childs.Current;
					var child = (T)nodeChild.Tag;
					result.Add(child);

					var _deepLimit = deepLimit - 1;
					if (deepLimit == null || _deepLimit > 0)
					{
						var childId = int.Parse(nodeChild.Name);
                        var oSubResult = GetDescendants<T>(childId, _deepLimit);
						result.AddRange(oSubResult);
                    } // if


                } //while

			return result;
		}

        protected override void WndProc(ref Message m)
        {
            // Message 0x0203 is dropped while CheckBoxes is on, so the base TreeView never handles
            // it.
            if (CheckBoxes && m.Msg == 0x0203)
                return;

            base.WndProc(ref m);
        }
    }
}
