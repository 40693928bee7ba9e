/*
 * A scene node that owns its components in two forms, an ordered list and a lookup by id, which
 * each add, delete and copy path keeps in step. A per-node counter hands out component ids upward
 * from 0, so a new node's Transform always gets id 0. Serialize writes the node id, parent id,
 * name, counter, a one-byte component count and each component after its id. Deserialize reads
 * that layout and older ones: it rebuilds the counter when it was not stored and turns
 * pre-version-2 Euler angles into a quaternion. The matrix and orientation helpers climb parent
 * ids through NodeTree.NodesById to convert between local and global values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData {


public class SceneNode : Node<SceneNode> {
    #region Class methods
    /// <summary>
    /// With _bNew false the node starts with no components and a null Transform; Clone uses this
    /// and then fills them with CopyFromNode.
    /// </summary>
    public SceneNode(NodeTree<SceneNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName, bool _bNew) :
            base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName) {
        mlComponents = new List<Component>();
        maComponentsById = new Dictionary<ushort, Component>();
        if (_bNew) {
            Transform = new Transform();
            mlComponents.Add(Transform);
            // Transform must always have Id 0.
            Transform.ComponentId = GetNextComponentId();
            maComponentsById[Transform.ComponentId] = Transform;
        }
    }

    /// <summary>
    /// Deserialize calls this with _bNew false and then adds the components it reads, which include
    /// the Transform.
    /// </summary>
    public SceneNode(NodeTree<SceneNode> _nodeTree, bool _bNew) : base(_nodeTree) {
        mlComponents = new List<Component>();
        maComponentsById = new Dictionary<ushort, Component>();
        if (_bNew) {
            Transform = new Transform();
            mlComponents.Add(Transform);
            // Transform must always have Id 0.
            Transform.ComponentId = GetNextComponentId();
            maComponentsById[Transform.ComponentId] = Transform;
        }
    }

    public IEnumerable<Component> AllComponents {
        get {
            return mlComponents;
        }
    }

    /// <summary>
    /// Ids only increase and are never reused after a delete. The check throws once the counter
    /// reaches 65535, so the highest id ever issued is 65534.
    /// </summary>
    private ushort GetNextComponentId() {
        if (muiNextComponentId >= UInt16.MaxValue) {
            throw new Exception("Maximum component count has been reached. Can't create new component.");
        }
        return muiNextComponentId++;
    }

    public virtual void Serialize(BinaryWriter _writer) {
        _writer.Write(NodeId);
        _writer.Write(ParentNodeId);
        _writer.Write(Name);
        _writer.Write(muiNextComponentId);
        // The count is a single byte, which matches the ReadByte in Deserialize.
        _writer.Write((byte)mlComponents.Count);
        foreach (Component component in mlComponents) {
            _writer.Write(component.ComponentId);
            component.Serialize(_writer);
        }
    }

    /// <summary>
    /// Version below 2 holds only a transform; versions 2 and 3 hold a component list without a
    /// stored counter; version 4 and later store the counter. Before version 3, component ids are
    /// their list index.
    /// </summary>
    public static SceneNode Deserialize(NodeTree<SceneNode> _nodeTree, BinaryReader _reader, ushort _uiFormatVersion = Scene.CurrentFormatVersion) {
        SceneNode node = new SceneNode(_nodeTree, false);
        node.NodeId = _reader.ReadUInt16();
        node.ParentNodeId = _reader.ReadUInt16();
        node.Name = _reader.ReadString();
        if (_uiFormatVersion >= 2) {
            // Component system
            if (_uiFormatVersion >= 4) {
                node.muiNextComponentId = _reader.ReadUInt16();
            }
            byte uiComponentCount = _reader.ReadByte();
            for (int iComponentIndex = 0; iComponentIndex < uiComponentCount; ++iComponentIndex) {
                Component component = Component.Deserialize(_reader, _uiFormatVersion);
                node.mlComponents.Add(component);
                if (_uiFormatVersion < 3) {
                    component.ComponentId = (ushort)iComponentIndex;
                }
                node.maComponentsById[component.ComponentId] = component;
                // Older formats stored no next id: it follows the highest id read.
                if (_uiFormatVersion < 4 && component.ComponentId >= node.muiNextComponentId) {
                    // For example, ids 0, 1 and 4 read in turn leave the counter at 5.
                    node.muiNextComponentId = (ushort)(component.ComponentId + 1);
                }
                // Find transform.
                if (component is Transform) {
                    // If more than one Transform is read, the field keeps the last one.
                    node.Transform = (Transform)component;
                }
            }
        } else {
            // Old format, node only had a transform.
            node.Transform = new Transform();
            node.mlComponents.Add(node.Transform);
            // Transform must always have Id 0.
            node.Transform.ComponentId = node.GetNextComponentId();
            node.maComponentsById[node.Transform.ComponentId] = node.Transform;
            node.Transform.Position = _reader.ReadVector3();
            node.Transform.Scale = _reader.ReadVector3();
            Vector3 vRotation = _reader.ReadVector3();
            // The stored angles are combined as X times Y, then times Z, then turned into a
            // normalized quaternion for Orientation.
            Matrix transform = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(vRotation.X), MonoHelpers.MatrixCreateRotationY(vRotation.Y));
            transform = MonoHelpers.MatrixMultiply(transform, MonoHelpers.MatrixCreateRotationZ(vRotation.Z));
            node.Transform.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(transform);
            MonoHelpers.NormalizeQuaternion(ref node.Transform.Orientation);
        }
        return node;
    }

    public override SceneNode Clone(NodeTree<SceneNode> _nodeTree, ushort _uiNewNodeId) {
        // The clone takes the new node id but keeps this node's parent id and name.
        SceneNode clonedNode = new SceneNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name, false);
        clonedNode.CopyFromNode(this);
        return clonedNode;
    }

    /// <summary>
    /// Replaces all components with clones that keep their original ids, and copies the counter
    /// too, so ids issued later on the copy cannot clash with the copied ones.
    /// </summary>
    public void CopyFromNode(SceneNode _node) {
        mlComponents.Clear();
        maComponentsById.Clear();
        foreach (Component component in _node.mlComponents) {
            Component clonedComponent = component.Clone();
            clonedComponent.ComponentId = component.ComponentId;
            if (clonedComponent is Transform) {
                Transform = (Transform)clonedComponent;
            }
            mlComponents.Add(clonedComponent);
            maComponentsById[clonedComponent.ComponentId] = clonedComponent;
        }
        muiNextComponentId = _node.muiNextComponentId;
    }

    public Matrix ComputeLocalMatrix() {
        // Scale first, then rotation, then translation, multiplied in that order.
        return MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateScale(Transform.Scale),
            MonoHelpers.MatrixCreateFromQuaternion(Transform.Orientation)), MonoHelpers.MatrixCreateTranslation(Transform.Position));
    }

    public Matrix ComputeGlobalMatrix() {
        Matrix transform = ComputeLocalMatrix();
        if (ParentNodeId != UInt16.MaxValue) {
            // Recurses up the parent chain: the local matrix times the parent's global matrix. A
            // parent id missing from NodesById throws from the dictionary indexer.
            transform = MonoHelpers.MatrixMultiply(transform, NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix());
        }
        return transform;
    }

    public void SetupFromGlobalMatrix(Matrix _matrix) {
        Quaternion qRotation;
        Vector3 vPosition, vScale;
        // Only scale is divided here. Position and orientation go through the global setters,
        // which undo the parent transform themselves.
        MonoHelpers.MatrixDecompose(_matrix, out vScale, out qRotation, out vPosition);
        Vector3 vParentScale = Vector3.One;
        if (ParentNodeId != UInt16.MaxValue) {
            Vector3 vParentPosition;
            Quaternion qParentRotation;
            MonoHelpers.MatrixDecompose(NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix(), out vParentScale, out qParentRotation, out vParentPosition);
        }
        // Componentwise: a global scale of (2,2,2) under a parent global scale of (2,1,1) gives a
        // local scale of (1,2,2).
        Transform.Scale = vScale / (vParentScale);
        SetGlobalPosition(vPosition);
        SetGlobalOrientation(qRotation);
    }

    /// <summary>
    /// Sets the global position of this node.
    /// </summary>
    public void SetGlobalPosition(Vector3 _vGlobalPosition) {
        // For a root the global position is already local. Otherwise the inverse of the parent's
        // global matrix brings it into the parent's space.
        Matrix parentTransform = ParentNodeId == UInt16.MaxValue ? MonoHelpers.MatrixIdentity : MonoHelpers.MatrixInvert(NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix());
        Transform.Position = MonoHelpers.MatrixGetTranslation(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateTranslation(_vGlobalPosition), parentTransform));
    }

    /// <summary>
    /// Gets the global orientation of this node.
    /// </summary>
    public Quaternion GetGlobalOrientation() {
        // The parent chain's orientation times the local orientation.
        return MonoHelpers.QuaternionMultiply(GetParentGlobalOrientation(), Transform.Orientation);
    }

    private Quaternion GetParentGlobalOrientation() {
        Quaternion qOrientation = MonoHelpers.QuaternionIdentity;
        SceneNode node = this;
        while (node.ParentNodeId != UInt16.MaxValue) {
            node = node.NodeTree.NodesById[node.ParentNodeId];
            // Each higher ancestor is multiplied on the left. With parent A and grandparent B the
            // result is B times A.
            qOrientation = MonoHelpers.QuaternionMultiply(node.Transform.Orientation, qOrientation);
        }
        return qOrientation;
    }

    /// <summary>
    /// Sets the global orientation of this node.
    /// </summary>
    public void SetGlobalOrientation(Quaternion _qGlobalOrientation) {
        // Removes the ancestors' rotation from the wanted global orientation by multiplying by its
        // inverse on the left.
        Transform.Orientation = MonoHelpers.QuaternionMultiply(MonoHelpers.QuaternionInverse(GetParentGlobalOrientation()), _qGlobalOrientation);
    }

    /// <summary>
    /// Adds a new component to this node and returns it, for further customization.
    /// </summary>
    public Component AddComponent(GameObjectComponentType _type) {
        Component component;
        // Transform has no case here, so this method cannot add a second transform.
        switch (_type) {
        case GameObjectComponentType.Camera:
            component = new Camera();
            break;
        case GameObjectComponentType.ModelRenderer:
            component = new ModelRenderer();
            break;
        case GameObjectComponentType.MapRenderer:
            component = new MapRenderer();
            break;
        case GameObjectComponentType.TextRenderer:
            component = new TextRenderer();
            break;
        case GameObjectComponentType.ScriptedBehavior:
            component = new ScriptedBehavior();
            break;
        case GameObjectComponentType.Physics:
            component = new Physics();
            break;
        case GameObjectComponentType.NetworkSync:
            component = new NetworkSync();
            break;
        default:
            // Unsupported types throw before anything is added, so no id is used up.
            throw new NotSupportedException();
        }
        mlComponents.Add(component);
        component.ComponentId = GetNextComponentId();
        maComponentsById[component.ComponentId] = component;
        return component;
    }

    /// <summary>
    /// Deletes the specified component.
    /// </summary>
    public bool DeleteComponent(ushort _uiComponentId) {
        // Unknown ids and the Transform both return false and change nothing. Any other component
        // is removed from both the list and the lookup.
        if (TryGetComponentById(_uiComponentId, out Component component)) {
            // Can't delete transform.
            if (component is Transform) {
                return false;
            }
            maComponentsById.Remove(_uiComponentId);
            mlComponents.Remove(component);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Attempts to find the specified component. If no component is found, returns false.
    /// </summary>
    public bool TryGetComponentById(ushort _uiComponentId, out Component _component) {
        return maComponentsById.TryGetValue(_uiComponentId, out _component);
    }
    #endregion

    #region Members
    /// <summary>
    /// Points to the node's Transform component. It stays null for a node built with _bNew false
    /// until components are added.
    /// </summary>
    public Transform Transform;
    /// <summary>
    /// Component order here decides serialization order.
    /// </summary>
    private List<Component> mlComponents;
    private Dictionary<ushort, Component> maComponentsById;
    /// <summary>
    /// The next id to hand out. It is serialized so loading does not have to rebuild it.
    /// </summary>
    private ushort muiNextComponentId;
    #endregion
}


} // End of namespace CraftStudioCommon.ProjectData
