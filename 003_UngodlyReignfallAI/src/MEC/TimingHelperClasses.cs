using UnityEngine;

namespace MEC
{
	/// <summary>
	/// An enum to store how debug info is displayed.
	/// </summary>
	public enum DebugInfoType {
		None,
		SeperateCoroutines,
		SeparateTags
	}

	/// <summary>
	/// An enum that allows you to choose the timing segment a Coroutine should run on.
	/// </summary>
	public enum Segment {
		/// <summary>
		/// Invalid is -1, so Update is 0 and the rest count up from it.
		/// </summary>
		Invalid = -1,
		Update,
		LateUpdate,
		SlowUpdate,
		RealtimeUpdate,
		EndOfFrame,
		FixedUpdate,
		LateFixedUpdate,
		ManualTimeframe
	}

	/// <summary>
	/// An enum that describes how a new Coroutine behaves when one with the same key is running.
	/// </summary>
	public enum SingletonBehavior {
		Abort,
		Overwrite,
		Wait,
		AbortAndUnpause
	}
}
