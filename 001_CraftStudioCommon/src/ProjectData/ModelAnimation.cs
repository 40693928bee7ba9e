/*
 * Stores a model's keyframed animation and reads and writes it as binary. ModelAnimation maps node
 * names to ModelNodeAnimation objects, and each of those holds five frame-indexed keyframe lists:
 * position, orientation, block size, pivot offset and scale. Serialize and Deserialize walk the
 * same fixed sequence: asset header, duration, hold flag, then for each node the five lists in one
 * order, so both sides must change together. Editing goes through the Set methods, which update a
 * keyframe in place or add one. GetNearestKeyFrames treats the timeline as a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Per-node keyframe data. Each list is keyed by frame index, so its keys stay in ascending
    /// order and each channel has at most one keyframe per frame.
    /// </summary>
    public class ModelNodeAnimation
    {
        public ModelNodeAnimation()
        {
            PositionKeyFrames = new SortedList<ushort,ModelNodePositionKeyFrame>();
            OrientationKeyFrames = new SortedList<ushort,ModelNodeOrientationKeyFrame>();
            BlockSizeKeyFrames = new SortedList<ushort,ModelNodeBlockSizeKeyFrame>();
            PivotOffsetKeyFrames = new SortedList<ushort,ModelNodePivotOffsetKeyFrame>();
            ScaleKeyFrames = new SortedList<ushort,ModelNodeScaleKeyFrame>();
        }

        public SortedList<ushort, ModelNodePositionKeyFrame> PositionKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeOrientationKeyFrame> OrientationKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeBlockSizeKeyFrame> BlockSizeKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodePivotOffsetKeyFrame> PivotOffsetKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeScaleKeyFrame> ScaleKeyFrames { get; private set; }

        /// <summary>
        /// Writes the five channels in a fixed order, and Deserialize reads them back in that same
        /// order; reordering either side misreads every later channel.
        /// </summary>
        public void Serialize( BinaryWriter _writer )
        {
            SerializeKeyFrames( _writer, PositionKeyFrames );
            SerializeKeyFrames( _writer, OrientationKeyFrames );
            SerializeKeyFrames( _writer, BlockSizeKeyFrames );
            SerializeKeyFrames( _writer, PivotOffsetKeyFrames );
            SerializeKeyFrames( _writer, ScaleKeyFrames );
        }

        /// <summary>
        /// Layout per channel: a ushort count, then for each keyframe its ushort frame index
        /// followed by the keyframe's own bytes, in ascending frame order.
        /// </summary>
        private void SerializeKeyFrames<T>( BinaryWriter _writer, SortedList<ushort,T> _aKeyFrames ) where T : ModelNodeKeyFrame
        {
            _writer.Write((ushort)_aKeyFrames.Count);
            foreach ( KeyValuePair<ushort,T> keyFrame in _aKeyFrames )
            {
                _writer.Write(keyFrame.Key);
                keyFrame.Value.Serialize(_writer);
            }
        }

        /// <summary>
        /// The format version is passed down so each keyframe type can read layouts written under
        /// older versions.
        /// </summary>
        public static ModelNodeAnimation Deserialize( BinaryReader _reader, ushort _uiFormatVersion )
        {
            ModelNodeAnimation nodeAnim = new ModelNodeAnimation();
            nodeAnim.PositionKeyFrames = DeserializeKeyFrames<ModelNodePositionKeyFrame>( _reader, _uiFormatVersion );
            nodeAnim.OrientationKeyFrames = DeserializeKeyFrames<ModelNodeOrientationKeyFrame>( _reader, _uiFormatVersion );
            nodeAnim.BlockSizeKeyFrames = DeserializeKeyFrames<ModelNodeBlockSizeKeyFrame>( _reader, _uiFormatVersion );
            nodeAnim.PivotOffsetKeyFrames = DeserializeKeyFrames<ModelNodePivotOffsetKeyFrame>( _reader, _uiFormatVersion );
            nodeAnim.ScaleKeyFrames = DeserializeKeyFrames<ModelNodeScaleKeyFrame>( _reader, _uiFormatVersion );
            return nodeAnim;
        }

        /// <summary>
        /// If the data holds the same frame index twice, the indexer keeps the later keyframe, so
        /// the list can end up shorter than the count read.
        /// </summary>
        private static SortedList<ushort,T> DeserializeKeyFrames<T>( BinaryReader _reader, ushort _uiFormatVersion ) where T : ModelNodeKeyFrame, new()
        {
            SortedList<ushort,T> aKeyFrames = new SortedList<ushort, T>();
            ushort uiCount = _reader.ReadUInt16();
            for ( ushort i = 0; i < uiCount; ++i )
            {
                ushort uiKey = _reader.ReadUInt16();

                T keyFrame = new T();
                keyFrame.Deserialize( _reader, _uiFormatVersion );
                aKeyFrames[uiKey] = keyFrame;
            }
            return aKeyFrames;
        }

        /// <summary>
        /// LINQ Union yields each frame index once, in order of first appearance, and does not
        /// sort. With position keys {0,10} and orientation keys {5}, the result is 0, 10, 5. It is
        /// evaluated lazily over the live key lists.
        /// </summary>
        public IEnumerable<ushort> GetJoinedKeyFrameIndices()
        {
            return PositionKeyFrames.Keys.Union( OrientationKeyFrames.Keys ).Union( BlockSizeKeyFrames.Keys ).Union( PivotOffsetKeyFrames.Keys ).Union( ScaleKeyFrames.Keys );
        }

        /// <summary>
        /// True if any of the five channels has a keyframe at this frame.
        /// </summary>
        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex)
        {
            return PositionKeyFrames.ContainsKey( _uiFrameIndex ) ||
                    OrientationKeyFrames.ContainsKey( _uiFrameIndex ) ||
                    BlockSizeKeyFrames.ContainsKey( _uiFrameIndex ) ||
                    PivotOffsetKeyFrames.ContainsKey( _uiFrameIndex ) ||
                    ScaleKeyFrames.ContainsKey( _uiFrameIndex );
        }

        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex, TransformMode _transformMode)
        {
            switch ( _transformMode )
            {
                case TransformMode.Position: return PositionKeyFrames.ContainsKey( _uiFrameIndex );
                case TransformMode.Orientation: return OrientationKeyFrames.ContainsKey( _uiFrameIndex );
                case TransformMode.BlockSize: return BlockSizeKeyFrames.ContainsKey( _uiFrameIndex );
                case TransformMode.PivotOffset: return PivotOffsetKeyFrames.ContainsKey( _uiFrameIndex );
                case TransformMode.Scale: return ScaleKeyFrames.ContainsKey( _uiFrameIndex );
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Dispatches to the generic overload for the requested channel; an unknown mode throws
        /// NotSupportedException.
        /// </summary>
        public bool GetNearestKeyFrames( TransformMode _transformMode, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex )
        {
            switch ( _transformMode )
            {
                case TransformMode.Position: return GetNearestKeyFrames( PositionKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex );
                case TransformMode.Orientation: return GetNearestKeyFrames( OrientationKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex );
                case TransformMode.BlockSize: return GetNearestKeyFrames( BlockSizeKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex );
                case TransformMode.PivotOffset: return GetNearestKeyFrames( PivotOffsetKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex );
                case TransformMode.Scale: return GetNearestKeyFrames( ScaleKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex );
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Finds the keyframes on either side of a frame, wrapping around as on a looping timeline,
        /// and a key equal to the frame counts as the previous one. With keys {5,10,20}: frame 12
        /// gives 10 and 20, frame 10 gives 10 and 20, frame 3 gives 20 and 5, and frame 25 gives 20
        /// and 5. With a single key, both outputs are that key. It returns false only for an empty
        /// list, leaving both outputs at ushort.MaxValue.
        /// </summary>
        public bool GetNearestKeyFrames<T>( SortedList<ushort,T> _aKeyFrames, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex )
        {
            // Setup default return values.
            _uiPrevKeyFrameIndex = ushort.MaxValue;
            _uiNextKeyFrameIndex = ushort.MaxValue;

            // Look for matching key frames in both directions.
            if ( _aKeyFrames.Keys.Count > 0 && _aKeyFrames.Keys[_aKeyFrames.Keys.Count-1] <= _uiFrameIndex )
            {
                _uiPrevKeyFrameIndex = _aKeyFrames.Keys[ _aKeyFrames.Keys.Count-1 ];
                _uiNextKeyFrameIndex = _aKeyFrames.Keys[ 0 ];
                return true;
            }

            for ( int i=0; i<_aKeyFrames.Keys.Count; ++i )
            {
                if ( _aKeyFrames.Keys[i] > _uiFrameIndex )
                {
                    // Adding Count-1 before the modulo makes i=0 wrap to the last key instead of
                    // going negative. For keys {5,10,20}, i=0 gives index (0+2)%3=2, which is key
                    // 20.
                    _uiPrevKeyFrameIndex = _aKeyFrames.Keys[ (i+_aKeyFrames.Keys.Count-1)%_aKeyFrames.Keys.Count];
                    _uiNextKeyFrameIndex = _aKeyFrames.Keys[i];
                    return true;
                }
            }

            // Reached only when the list is empty: a non-empty list either took the branch above
            // or has a last key greater than the frame, which the loop finds.
            return false;
        }

        /// <summary>
        /// When the frame already has a keyframe, its object is updated in place, so any other
        /// reference to it sees the new delta; otherwise a new keyframe is inserted.
        /// </summary>
        public void SetPositionKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodePositionKeyFrame currentKeyFrame;
            if (PositionKeyFrames.TryGetValue(_uiFrameIndex, out currentKeyFrame))
            {
                currentKeyFrame.Delta = _vDelta;
            }
            else
            {
                PositionKeyFrames[_uiFrameIndex] = new ModelNodePositionKeyFrame(_vDelta);
            }
        }

        public void SetOrientationKeyFrame(ushort _uiFrameIndex, Quaternion _qDelta)
        {
            ModelNodeOrientationKeyFrame currentKeyFrame;
            // Same update-or-insert as the other setters, done by first inserting a default
            // keyframe if none exists, then assigning the delta in either case.
            if (!OrientationKeyFrames.TryGetValue(_uiFrameIndex, out currentKeyFrame))
            {
                currentKeyFrame = new ModelNodeOrientationKeyFrame();
                OrientationKeyFrames[_uiFrameIndex] = currentKeyFrame;
            }
            currentKeyFrame.Delta = _qDelta;
        }

        public void SetBlockSizeKeyFrame(ushort _uiFrameIndex, IntVector3 _vDelta)
        {
            ModelNodeBlockSizeKeyFrame currentKeyFrame;
            if (BlockSizeKeyFrames.TryGetValue(_uiFrameIndex, out currentKeyFrame))
            {
                currentKeyFrame.Delta = _vDelta;
            }
            else
            {
                BlockSizeKeyFrames[_uiFrameIndex] = new ModelNodeBlockSizeKeyFrame( _vDelta );
            }
        }

        public void SetPivotOffsetKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodePivotOffsetKeyFrame currentKeyFrame;
            if (PivotOffsetKeyFrames.TryGetValue(_uiFrameIndex, out currentKeyFrame))
            {
                currentKeyFrame.Delta = _vDelta;
            }
            else
            {
                PivotOffsetKeyFrames[_uiFrameIndex] = new ModelNodePivotOffsetKeyFrame(_vDelta);
            }
        }

        public void SetScaleKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodeScaleKeyFrame currentKeyFrame;
            if (ScaleKeyFrames.TryGetValue(_uiFrameIndex, out currentKeyFrame))
            {
                currentKeyFrame.Delta = _vDelta;
            }
            else
            {
                ScaleKeyFrames[_uiFrameIndex] = new ModelNodeScaleKeyFrame(_vDelta);
            }
        }
    }

    /// <summary>
    /// ModelAnimation class
    /// </summary>
    public class ModelAnimation : Asset
    {
        /// <summary>
        /// Written into every saved animation; Deserialize rejects any higher version.
        /// </summary>
        public const ushort CurrentFormatVersion = 3;
        /// <summary>
        /// Length of one frame in seconds, about 1/30.
        /// </summary>
        public const float FrameDuration = 0.033333335f;	// 30 frames per second

        /// <summary>
        /// Static and writable, so it is shared by every animation.
        /// </summary>
        static public ushort MinimumDuration = 1;
        /// <summary>
        /// Length in frames.
        /// </summary>
        public ushort Duration = 30;
        /// <summary>
        /// Stored only from format version 3 on; animations read from older data keep false.
        /// </summary>
        public bool HoldLastKeyframe = false;

        /// <summary>
        /// Keyed by node name; each value holds that node's keyframes.
        /// </summary>
        public Dictionary<string,ModelNodeAnimation> NodeAnimationByNodeNames;


        public ModelAnimation( ushort _uiId ) : base(_uiId)
        {
            NodeAnimationByNodeNames = new Dictionary<string,ModelNodeAnimation>();
        }

        /// <summary>
        /// Always writes the current format version, so an animation loaded from older data is
        /// saved in the current layout. Node names use BinaryWriter's length-prefixed string
        /// encoding, which matches ReadString in Deserialize.
        /// </summary>
        public override void Serialize( BinaryWriter _writer )
        {
            _writer.Write((byte)ProjectEntryType.ModelAnimation);
            _writer.Write(CurrentFormatVersion);

            _writer.Write(Duration);
            _writer.Write((byte)(HoldLastKeyframe ? 1 : 0));

            _writer.Write((ushort)NodeAnimationByNodeNames.Count);
            foreach ( KeyValuePair<string,ModelNodeAnimation> nodeAnim in NodeAnimationByNodeNames )
            {
                _writer.Write( nodeAnim.Key );
                nodeAnim.Value.Serialize( _writer );
            }
        }

        /// <summary>
        /// Reads what Serialize writes. A wrong entry type byte throws InvalidDataException, and a
        /// version newer than CurrentFormatVersion throws NotSupportedException, both before any
        /// animation data is read.
        /// </summary>
        public static ModelAnimation Deserialize( ushort _uiId, BinaryReader _reader )
        {
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if ( entryType != ProjectEntryType.ModelAnimation )
            {
                throw new InvalidDataException();
            }
            ushort uiFormatVersion = _reader.ReadUInt16();
            if ( uiFormatVersion > CurrentFormatVersion )
            {
                throw new NotSupportedException();
            }
            ModelAnimation anim = new ModelAnimation(_uiId);

            anim.Duration = _reader.ReadUInt16();
            // Data below version 3 has no hold byte, so reading one there would shift every later
            // field.
            if ( uiFormatVersion >= 3 )
            {
                anim.HoldLastKeyframe = _reader.ReadByte() != 0;
            }

            ushort uiNodeAnimCount = _reader.ReadUInt16();
            for ( int i = 0; i < uiNodeAnimCount; ++i )
            {
                string strNodeName = _reader.ReadString();
                // A repeated node name replaces the earlier entry.
                anim.NodeAnimationByNodeNames[strNodeName] = ModelNodeAnimation.Deserialize(_reader, uiFormatVersion);
            }
            return anim;
        }

        /// <summary>
        /// Nothing in the animation is remapped; the mapping is ignored.
        /// </summary>
        public override void UpdateAssetReferences( Dictionary<ushort,ushort> _aEntryMapping )
        {
            // nothing to do
        }

    }
}
