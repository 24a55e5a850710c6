/*
 * Singleton camera controller whose modes are CameraState actions on a stack. PushState creates
 * each concrete state type once by reflection, passing this manager, then caches it and pushes the
 * cached instance unless it is already current. Enabling pushes the orbit state and subscribes to
 * planet selection. Each newly selected planet pushes orbit again and becomes the target.
 * ToggleMode flips between free and orbit cameras.
 */
using ZenleVia.Logging;
using ZenleVia.UnityUtils.Common.Attributes;
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	/// <summary>
	/// Manages the camera state using an Action Stack approach.
	/// </summary>
	public partial class CameraManager : ActionStackBase<CameraManager.CameraState>
	{
		#region Logging

		private static readonly DLogCategory LogCategory = new("CameraManager", Color.aliceBlue);

		#endregion

		#region Singleton

		private static CameraManager _instance;
		/// <summary>
		/// Returns null outside play mode; otherwise it is found lazily in the scene and cached.
		/// </summary>
		public static CameraManager Instance
		{
			get
			{
				if (!Application.isPlaying) return null;
				if (!_instance) _instance = FindFirstObjectByType<CameraManager>();
				return _instance;
			}
		}

		#endregion

		#region Serialized Variables

		[field: Header("Camera")]
		[field: SerializeField, ReadOnlyField] public Camera TargetCamera { get; private set; }
		[field: SerializeField, ReadOnlyField] public Transform FollowTransform { get; private set; }
		[field: SerializeField, ReadOnlyField] public Transform TargetTransform { get; private set; }

		[field: Header("Movement & Inertia")]
		[field: SerializeField] public float RotationSpeed { get; private set; } = 50f;
		[field: SerializeField] public float Acceleration { get; private set; } = 10f;
		[field: SerializeField] public float Drag { get; private set; } = 6f;
		[field: SerializeField] public float RollSpeed { get; private set; } = 50f;

		[field: Header("Follow Settings")]
		[field: SerializeField] public float FollowSmoothTime { get; private set; } = 0.15f;

		[field: Header("Zoom Settings")]
		[field: SerializeField] public float ZoomSpeed { get; private set; } = 5f;
		[field: SerializeField] public float MinDistance { get; private set; } = 2f;
		[field: SerializeField] public float MaxDistance { get; private set; } = 50f;
		[field: SerializeField] public float ZoomSmoothTime { get; private set; } = 0.15f;

		[field: Header("Fit Settings")]
		[field: SerializeField] public float FitPadding { get; private set; } = 1.2f;

		#endregion

		#region Cache

		/// <summary>
		/// One instance per concrete type is reused across pushes, so a state keeps its fields
		/// between uses.
		/// </summary>
		Dictionary<Type, CameraState> stateCache = new();

		#endregion

		#region MonoBehaviour

		private void Awake()
		{
			// A duplicate removes only this component, not its GameObject.
			if (_instance && _instance != this)
			{
				Destroy(this);
				return;
			}

			_instance = this;
		}

		private void OnEnable()
		{
			if (!TargetCamera) TargetCamera = GetComponentInChildren<Camera>();
			// If none is assigned, a new empty GameObject is created to serve as the follow
			// target.
			if (!FollowTransform) FollowTransform = new GameObject("CameraFollowTarget").transform;

			PushState<OrbitCameraState>();

			InteractionManager.Instance.OnSelectedPlanetChanged += OnSelectedPlanetChanged;
		}
		private void OnDisable()
		{
			if (InteractionManager.Instance != null)
			{
				InteractionManager.Instance.OnSelectedPlanetChanged -= OnSelectedPlanetChanged;
			}
		}

		private void OnSelectedPlanetChanged(NetworkPlanet newPlanet)
		{
			if (!newPlanet) return;

			// This must come before SetTarget, because the rotation flag only reaches the orbit
			// state when it is the current action.
			PushState<OrbitCameraState>();
			SetTarget(newPlanet.transform, true);
		}

		#endregion

		#region Methods

		public void SetTarget(Transform target, bool keepRelativeRotation)
		{
			TargetTransform = target;

			// Other states only get the new target.
			if (CurrentAction is OrbitCameraState orbitState)
			{
				orbitState.SetRelativeRotation(keepRelativeRotation);
			}
		}

		public void PushState<TState>() where TState : CameraState, IAction
		{
			Type stateType = typeof(TState);

			// Activator cannot create these, so they are rejected here.
			if (stateType.IsAbstract || stateType.IsInterface)
			{
				DLogger.LogWarning($"Cannot switch to abstract class or interface '{stateType.Name}'", this, LogCategory);
				return;
			}

			if (!stateCache.TryGetValue(stateType, out CameraState cachedState))
			{
				// Needs a constructor taking only a CameraManager; states whose constructors take
				// more arguments cannot be created this way.
				cachedState = (CameraState)Activator.CreateInstance(stateType, new object[] { this });
				stateCache.Add(stateType, cachedState);
			}

			// Prevents pushing the same cached instance on top of itself.
			if (CurrentAction == cachedState) return;
			
			PushAction(cachedState, false);
		}

		public void ToggleMode()
		{
			// Any state other than free cam, first-person included, switches to free cam.
			if (CurrentAction is FreeCamState)
				PushState<OrbitCameraState>();
			else
				PushState<FreeCamState>();
		}
		#endregion
	}
}
