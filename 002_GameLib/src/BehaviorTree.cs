/*
 * Holds the root and interrupt sequences. The first Compile call sets each node's Parent
 * recursively, and later calls do nothing.
 */
using System.Linq;

namespace GameLib
{
	public class BehaviorTree<T>
	{
		public BSequence<T> Root = new BSequence<T>("root");
		public BSequence<T> Interrupts = new BSequence<T>("interrupts");

		internal bool _compiled = false;

		public void Compile()
		{
			if (_compiled)
				return;
			_compiled = true;
			AssignParent(Interrupts);
			AssignParent(Root);
		}

		private void AssignParent(BehaviorNode<T> node)
		{
			foreach (var child in node.Children().ToArray())
			{
				child.Parent = node;
				AssignParent(child);
			}
		}
	}
}
