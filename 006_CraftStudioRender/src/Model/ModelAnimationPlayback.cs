using System;
using System.Collections.Generic;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using Microsoft.Xna.Framework;

namespace CraftStudio.Render.Model
{
	/// <summary>
	/// Plays a model animation: keeps the time and poses a node tree at that time, as the rest pose
	/// plus the key frame deltas of each node's track, found by node name.
	/// </summary>
	public class ModelAnimationPlayback
	{
		public ModelAnimation Animation { get; private set; }

		/// <summary>
		/// In seconds, from 0 to Duration.
		/// </summary>
		public float Time { get; private set; }

		public bool Loop = true;

		public float Duration { get { return Animation.Duration * ModelAnimation.FrameDuration; } }

		/// <summary>
		/// A looping animation plays on; one that does not stops at its end.
		/// </summary>
		public bool IsAnimationPlaying { get { return Loop || Time < Duration; } }

		public ModelAnimationPlayback(ModelAnimation _animation)
		{
			Animation = _animation;
		}

		/// <summary>
		/// Time moving on wraps around when looping and stops at the end otherwise; a time that is
		/// set (_bClamp) is only clamped to the animation.
		/// </summary>
		public void SetTime(float _fTime, bool _bClamp)
		{
			if (Loop && !_bClamp && Duration > 0)
			{
				Time = _fTime % Duration;
				if (Time < 0)
					Time += Duration;
			}
			else
			{
				Time = MathHelper.Clamp(_fTime, 0, Duration);
			}
		}

		/// <summary>
		/// Overwrites each node of _target with its namesake in _restPose (same node id), then adds
		/// the animation's deltas at the current time.
		/// </summary>
		public void SetupNodeTree(NodeTree<ModelNode> _target, NodeTree<ModelNode> _restPose)
		{
			float fFrame = Time / ModelAnimation.FrameDuration;

			foreach (ModelNode node in _target.NodesById.Values)
			{
				ModelNode restNode;
				if (!_restPose.NodesById.TryGetValue(node.NodeId, out restNode))
					continue;
				node.CopyFromNode(restNode);

				ModelNodeAnimation nodeAnimation;
				if (!Animation.NodeAnimationByNodeNames.TryGetValue(node.Name, out nodeAnimation))
					continue;

				ModelNodePositionKeyFrame prevPosition, nextPosition;
				float fRatio;
				if (GetKeyFrames(nodeAnimation, nodeAnimation.PositionKeyFrames, fFrame, out prevPosition, out nextPosition, out fRatio))
					node.Position += Vector3.Lerp(prevPosition.Delta, nextPosition.Delta, fRatio);

				ModelNodeOrientationKeyFrame prevOrientation, nextOrientation;
				if (GetKeyFrames(nodeAnimation, nodeAnimation.OrientationKeyFrames, fFrame, out prevOrientation, out nextOrientation, out fRatio))
					node.Orientation = node.Orientation * Quaternion.Slerp(prevOrientation.Delta, nextOrientation.Delta, fRatio);

				ModelNodeBlockSizeKeyFrame prevSize, nextSize;
				if (GetKeyFrames(nodeAnimation, nodeAnimation.BlockSizeKeyFrames, fFrame, out prevSize, out nextSize, out fRatio))
				{
					Vector3 vSizeDelta = Vector3.Lerp(prevSize.Delta.ToVector3(), nextSize.Delta.ToVector3(), fRatio);
					node.Size += new IntVector3((int)Math.Round(vSizeDelta.X), (int)Math.Round(vSizeDelta.Y), (int)Math.Round(vSizeDelta.Z));
				}

				ModelNodePivotOffsetKeyFrame prevPivot, nextPivot;
				if (GetKeyFrames(nodeAnimation, nodeAnimation.PivotOffsetKeyFrames, fFrame, out prevPivot, out nextPivot, out fRatio))
					node.PivotOffset += Vector3.Lerp(prevPivot.Delta, nextPivot.Delta, fRatio);

				ModelNodeScaleKeyFrame prevScale, nextScale;
				if (GetKeyFrames(nodeAnimation, nodeAnimation.ScaleKeyFrames, fFrame, out prevScale, out nextScale, out fRatio))
					node.Scale += Vector3.Lerp(prevScale.Delta, nextScale.Delta, fRatio);
			}
		}

		/// <summary>
		/// The key frames around _fFrame and how far along from the first to the second, shaped by
		/// the first one's interpolation mode. Past the last key frame the track runs on to the
		/// first one, across the end of the animation, unless the animation holds its last key.
		/// </summary>
		private bool GetKeyFrames<T>(ModelNodeAnimation _nodeAnimation, SortedList<ushort, T> _track, float _fFrame, out T _prev, out T _next, out float _fRatio) where T : ModelNodeKeyFrame
		{
			_prev = null;
			_next = null;
			_fRatio = 0;

			ushort uiPrev, uiNext;
			if (!_nodeAnimation.GetNearestKeyFrames(_track, (ushort)_fFrame, out uiPrev, out uiNext))
				return false;
			_prev = _track[uiPrev];
			_next = _track[uiNext];

			bool bWraps = uiNext <= uiPrev;
			if (bWraps && Animation.HoldLastKeyframe)
				return true;

			float fSpan = uiNext - uiPrev;
			float fElapsed = _fFrame - uiPrev;
			if (bWraps)
				fSpan += Animation.Duration;
			if (fElapsed < 0)
				fElapsed += Animation.Duration;
			float fLinear = MathHelper.Clamp(fElapsed / fSpan, 0, 1);

			switch (_prev.InterpolationMode)
			{
				case InterpolationMode.Linear: _fRatio = fLinear; break;
				case InterpolationMode.Smooth: _fRatio = MathHelper.SmoothStep(0, 1, fLinear); break;
				default: _fRatio = 0; break;
			}
			return true;
		}
	}
}
