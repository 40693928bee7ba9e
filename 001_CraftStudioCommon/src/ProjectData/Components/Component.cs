using Lidgren.Network;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData.Components
{
    public class GameObjectComponentInvalidMessageException : Exception
    {
        public GameObjectComponentInvalidMessageException(string _strMessage)
            : base(_strMessage)
        {
        }
    }
    public abstract class Component
    {
        /// <summary>
        /// Mapping of the game object component type with the corresponding objects
        /// </summary>
        public static Dictionary<GameObjectComponentType, Type> ComponentTypeMap = new Dictionary<GameObjectComponentType, Type>()
    {
        { GameObjectComponentType.Transform, typeof(Transform) },
        { GameObjectComponentType.Camera, typeof(Camera) },
        { GameObjectComponentType.ModelRenderer, typeof(ModelRenderer) },
        { GameObjectComponentType.MapRenderer, typeof(MapRenderer) },
        { GameObjectComponentType.TextRenderer, typeof(TextRenderer) },
        { GameObjectComponentType.ScriptedBehavior, typeof(ScriptedBehavior) },
        { GameObjectComponentType.Physics, typeof(Physics) },
        { GameObjectComponentType.NetworkSync, typeof(NetworkSync) },
    };

        /// <summary>
        /// Component local id (only meaningful per GameObject and per CollectionType)
        /// 65535 (0xFFFF) is the invalid Id
        /// </summary>
        public UInt16 ComponentId = 0xFFFF;

        /// <summary>
        /// Clone components
        /// </summary>
        public abstract Component Clone();

        /// <summary>
        /// Serialize a component
        /// </summary>
        /// <param name="_writer">The output stream writer</param>
        public abstract void Serialize(BinaryWriter _writer);

        /// <summary>
        /// Deserialize any type of component
        /// </summary>
        /// <param name="_reader">The input stream reader</param>
        /// <param name="_uiFormatVersion">The data format version</param>
        public static Component Deserialize(BinaryReader _reader, UInt16 _uiFormatVersion)
        {
            // Versions before 3 stored no id, so the component gets the invalid id 0xFFFF.
            UInt16 componentId = (_uiFormatVersion >= 3) ? _reader.ReadUInt16() : (UInt16)0xFFFF;
            GameObjectComponentType type = (GameObjectComponentType)_reader.ReadByte();
            // Reflection finds the concrete type's static Deserialize(BinaryReader, UInt16) by
            // name, so each component type must declare one. A type byte that is not in
            // ComponentTypeMap throws KeyNotFoundException. Exceptions raised inside the call
            // arrive wrapped in TargetInvocationException.
            Component component = (Component)ComponentTypeMap[type].GetMethod("Deserialize").Invoke(null, new object[] { _reader, _uiFormatVersion });
            component.ComponentId = componentId;
            return component;
        }
        /// <summary>
        /// Remaps stored asset ids through _aEntryMapping.
        /// </summary>
        public abstract void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping);

        public abstract void ApplyMessage(NetBuffer _msg);
    }
}
