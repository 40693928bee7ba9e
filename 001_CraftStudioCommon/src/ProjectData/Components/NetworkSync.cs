/*
 * Marks a game object for network sync; it has no settings, so serializing it writes only its type
 * byte, and applying a message or remapping references changes nothing.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.Serialization;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components {
    public class NetworkSync : Component {
        public NetworkSync() {
        }

        public override Component Clone() {
            return new NetworkSync();
        }

        public override void Serialize(BinaryWriter _writer) {
            _writer.Write((byte)GameObjectComponentType.NetworkSync);
        }

        /// <summary>
        /// Reads nothing, because Serialize writes only the type byte and the caller reads that
        /// byte before calling here.
        /// </summary>
        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion) {
            return new NetworkSync();
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping) {
        }

        public override void ApplyMessage(NetBuffer _msg) {
        }
    }
}
