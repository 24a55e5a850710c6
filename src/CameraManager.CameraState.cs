/*
 * Base for camera modes on the manager's stack, holding the manager in mgr; by default a state
 * never reports itself done.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public partial class CameraManager
	{
		public abstract class CameraState : Action
		{
			public override bool IsDone => false;

			protected readonly CameraManager mgr;

			public CameraState(CameraManager manager)
			{
				mgr = manager;
			}
		}
	}
}
