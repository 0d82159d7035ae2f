/*
 * Names the states a network task can report, from not yet started to its outcome.
 */
using UnityEngine;

namespace com.dalvalin.space {
	public enum NetworkTaskCondition {
		NotStarted,
		Pending,
		Succeed,
		Timeout,
		Error
	}
}
