/*
 * A serializable link from one direction to another, guarded by a condition. Copying shares both
 * directions but builds the condition through HACK_CreateCopy.
 */
namespace DirectorSystem
{
	using System;

	[Serializable]
	public class Transition
	{
		public string name;
		public Direction from;
		public Direction to;
		public BoolRef condition;

		public Transition() { }

		public Transition( Transition transition )
		{
			name = transition.name;
			from = transition.from;
			to = transition.to;
			condition = transition.condition.HACK_CreateCopy();
		}

		public bool IsSelfTransition()
		{
			return from == to;
		}
	}
}
