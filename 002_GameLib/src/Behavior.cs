/*
 * Runs a behavior tree and remembers which node reported Running, so the next Update resumes there
 * instead of at the root. When interrupts are checked and the interrupt sequence fails, the
 * remembered node is dropped and the root runs again.
 */
using System;


namespace GameLib
{
	public class Behavior<T>
	{
		public BehaviorTree<T> Tree;

		public BehaviorNode<T> Running = null;

		public Behavior(BehaviorTree<T> tree)
		{
			Tree = tree;
		}

		public void Update(T data, bool CheckInterrupts)
		{
			if (CheckInterrupts)
			{
				var interruptOutput = RunTreeDown(Tree.Interrupts, data);
				if (interruptOutput.Item1 == eBehaviorStatus.Failure)
				{
					Running = null;
				}
			}

			if (Running != null)
			{
				var result = RunTreeRelative(Running, data);
				if (result.Item1 == eBehaviorStatus.Running)
				{
					Running = result.Item2;
				}
				else
				{
					Running = null;
				}
			}
			else
			{
				var output = RunTreeDown(Tree.Root, data);
				if (output.Item1 == eBehaviorStatus.Running)
				{
					Running = output.Item2;
				}
			}
		}

		private Tuple<eBehaviorStatus, BehaviorNode<T>> RunTreeDown(BehaviorNode<T> node, T data) { return node.Update(data); }
		/// <summary>
		/// Updates the stored node first. If it stops running, each parent in turn continues from
		/// that child through UpdateRelative, and the topmost node finally runs from scratch.
		/// </summary>
		private Tuple<eBehaviorStatus, BehaviorNode<T>> RunTreeRelative(BehaviorNode<T> node, T data)
		{
			var rin = node.Update(data);
			if (rin.Item1 == eBehaviorStatus.Running)
				return rin;
			while (node.Parent != null)
			{
				var rel = node.Parent.UpdateRelative(data, node);
				if (rel.Item1 == eBehaviorStatus.Running)
					return rel;
				node = node.Parent;
			}

			return RunTreeDown(node, data);
		}
	}
}
