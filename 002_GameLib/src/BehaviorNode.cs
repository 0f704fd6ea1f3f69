/*
 * Each node returns a status together with a node, which Behavior stores so it can resume later.
 * Composite nodes pass a child's result up unchanged, except the parallel node, which names
 * itself. The Parent links used when resuming are set by BehaviorTree.Compile.
 */
using System;
using System.Collections.Generic;

namespace GameLib
{
	public class BehaviorNode<T> 
	{
		public string Name;
		public BehaviorNode<T> Parent;

		public BehaviorNode(string name)
		{
			Name = name;
		}

		/// <summary>
		/// The base node has no behavior of its own: Children and Update throw unless a subclass
		/// overrides them.
		/// </summary>
		public virtual IEnumerable<BehaviorNode<T>> Children() { throw new NotImplementedException(); }
		public virtual Tuple<eBehaviorStatus, BehaviorNode<T>> Update(T data) { throw new NotImplementedException(); }
		/// <summary>
		/// By default, resuming ignores which child finished and simply runs this node again.
		/// </summary>
		public virtual Tuple<eBehaviorStatus, BehaviorNode<T>> UpdateRelative(T data, BehaviorNode<T> child) { return this.Update(data); }

		public override string ToString()
		{
			return Name;
		}
	}

	public class BDo<U> : BehaviorNode<U>
	{
		private Func<U, eBehaviorStatus> _func;

		public BDo(string name, Func<U, eBehaviorStatus> func) : base(name)
		{
			_func = func;
		}

		public override IEnumerable<BehaviorNode<U>> Children() { return new List<BehaviorNode<U>>(); }
		public override Tuple<eBehaviorStatus, BehaviorNode<U>> Update(U data) { return new Tuple<eBehaviorStatus, BehaviorNode<U>>(_func.Invoke(data), this); }
	}

	public class BSequence<U> : BehaviorNode<U>
	{
		public List<BehaviorNode<U>> Leafs = new List<BehaviorNode<U>>();

		public BSequence(string name, params BehaviorNode<U>[] nodes) : base(name)
		{
			Do(nodes);
		}

		public void Do(params BehaviorNode<U>[] nodes)
		{
			Leafs.AddRange(nodes);
		}

		public override IEnumerable<BehaviorNode<U>> Children() { return Leafs; }

		public override Tuple<eBehaviorStatus, BehaviorNode<U>> UpdateRelative(U data, BehaviorNode<U> child)
		{
			// Resumes from the given child and includes it: with leaves A, B, C and child B, the
			// run covers B and then C.
			int index = Leafs.IndexOf(child);
			var list = Leafs.GetRange(index, Leafs.Count-index);
			return RunSet(data, list);
		}

		public override Tuple<eBehaviorStatus, BehaviorNode<U>> Update(U data)
		{
			return RunSet(data, Leafs);
		}

		/// <summary>
		/// Tries the leaves in order and returns the first result that is Success or Running; the
		/// leaves after it are not run on that call.
		/// </summary>
		public Tuple<eBehaviorStatus, BehaviorNode<U>> RunSet(U data, List<BehaviorNode<U>> nodes)
		{
			foreach (var leaf in nodes)
			{
				var state = leaf.Update(data);
				if (state.Item1 != eBehaviorStatus.Failure)
					return state;
			}
			// Returns a Failure tuple naming this node when every leaf fails or there are no
			// leaves.
			return new Tuple<eBehaviorStatus, BehaviorNode<U>>(eBehaviorStatus.Failure, this);
		}
	}

	public class BParallel<U> : BSequence<U>
	{
		public BParallel(string name, params BehaviorNode<U>[] nodes) : base(name, nodes) { }

		public override Tuple<eBehaviorStatus, BehaviorNode<U>> Update(U data)
		{
			// Every leaf runs unless one fails, and that failure is returned at once. Otherwise
			// the result is Running if any leaf ran with status Running, else Success, and this
			// node is named as its source.
			eBehaviorStatus ret = eBehaviorStatus.Success;
			foreach (var leaf in Leafs)
			{
				var status = leaf.Update(data);
				if (status.Item1 == eBehaviorStatus.Failure)
					return status;
				else if (ret == eBehaviorStatus.Success && status.Item1 == eBehaviorStatus.Running)
					ret = eBehaviorStatus.Running;
			}
			return new Tuple<eBehaviorStatus, BehaviorNode<U>>(ret, this);
		}
	}

	public class BConditional<U> : BehaviorNode<U>
	{
		public BehaviorNode<U> Leaf = null;
		private Func<U, eBehaviorStatus> _cond = null;

		public BConditional(string name, Func<U, eBehaviorStatus> cond, BehaviorNode<U> leaf) : base(name)
		{
			_cond = cond;
			Leaf = leaf;
		}

		public override IEnumerable<BehaviorNode<U>> Children()
		{
			yield return Leaf;
		}

		public override Tuple<eBehaviorStatus, BehaviorNode<U>> Update(U data)
		{
			// Any condition result other than Success, including Running, is returned as this
			// node's own status and the leaf is not run.
			var stat = _cond.Invoke(data);
			if (stat == eBehaviorStatus.Success)
				return Leaf.Update(data);
			return new Tuple<eBehaviorStatus, BehaviorNode<U>>(stat, this);
		}
	}
}
