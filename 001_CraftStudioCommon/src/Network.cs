/*
 * Holds networking values and message identifiers shared by the client, the server and the server
 * manager. Every message enum is backed by byte and numbered implicitly from zero, so a member's
 * wire value is its position in the list. The client enum and the server enum are separate lists,
 * and their same-named members do not share numbers.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon {
    /// <summary>
    /// Backed by int with implicit values, so Constant is 0, Linear 1 and Smooth 2.
    /// </summary>
    public enum InterpolationMode {
        Constant,
        Linear,
        Smooth
    }

    public static class Network {
        public const string AppIdentifier = "CraftStudio";
        /// <summary>
        /// ServerSettings.Port takes this value as its default; DefaultGamePort is a separate port.
        /// </summary>
        public const int Port = 4232;
        public const ushort ProtocolVersion = 58;
        public const int DefaultGamePort = 4233;

        /// <summary>
        /// Identifies client-to-server requests. QueryProjectList is 0, CreateProject 1 and
        /// DeleteProject 2. Inserting, removing or reordering a member shifts every later value, so
        /// both ends must be built from the same list.
        /// </summary>
        public enum ClientMessageType : byte {
            QueryProjectList,
            CreateProject,
            DeleteProject,
            LoadProjects,
            OpenProject,

            RequestProjectMembership,

            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,
            SetProjectMemberRole,
            WhitelistProjectMember,
            RemoveProjectMember,
            BlacklistProjectMember,

            /// <summary>
            /// The game control requests are in the same order as the server's game control
            /// messages, but their byte values differ because the enums that hold them differ.
            /// </summary>
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,

            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            MutateWhiteboard,

            SubscribeToRoom,
            UnsubscribeFromRoom,
            RoomChatMessage,

            /// <summary>
            /// This block and those below use the same names as the server enum for most members,
            /// yet AddScriptProperty and CreateGameObjectComponent appear there under other names.
            /// </summary>
            CreateProjectEntry,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,
            DuplicateAsset,
            TrashAsset,
            UntrashAsset,

            CreateAssetRevision,
            RestoreAssetRevision,

            CreateAssetForUpload,
            StartAssetUpload,
            AssetUploadChunk,
            CancelAllAssetUploads,
            DownloadAsset,
            CancelAssetDownload,
            UpdateAssetSubscriberCamera,

            CreateNode,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,
            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTextureSize,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            /// <summary>
            /// The server enum has no member with this name, so every later server member sits one
            /// position lower than its client counterpart.
            /// </summary>
            SetModelAnimationNodeKeyFrameInterpolationMode,
            RemoveModelAnimationNodeKeyFrame,

            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            CreateMapStreamingChannel,
            UpdateMapStreamingChannel,
            CancelMapStreamingChannel,
            SetMapTileSetId,
            SetMapBlockCuboidAt,
            DuplicateSceneNode,

            CreateGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            MutateDocument,

            MutateScript,
            UpdateAssetSubscriberCaret,
            AddScriptProperty,
            RemoveScriptProperty,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,
            SetSoundRawData,
            SetFontBaseCharacterSize,
            SetFontCharacterOffset
        }

        /// <summary>
        /// Backed by byte like the message enums, so Global is 0, Asset 1 and Moderator 2.
        /// </summary>
        public enum MessageRoomType : byte {
            Global,
            Asset,
            Moderator
        }

        /// <summary>
        /// StopServer is 0 and SaveAllProjects is 1.
        /// </summary>
        public enum ServerManagerMessageType : byte {
            StopServer,
            SaveAllProjects,
        }

        /// <summary>
        /// Identifies server-to-client messages. AuthenticationSuccessful takes value 0, so
        /// ServerMessageType.CreateProject is 2 while ClientMessageType.CreateProject is 1.
        /// Converting between the two enums by casting therefore gives the wrong member, so map
        /// them by name.
        /// </summary>
        public enum ServerMessageType : byte {
            AuthenticationSuccessful,

            ProjectList,
            CreateProject,
            DeleteProject,
            ProjectCreatedTicket,

            ProjectRequiresMembershipRequest,
            ProjectMembershipRequestAdded,

            ProjectMetadata,
            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,

            GameControlsList,
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,
            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            /// <summary>
            /// MemberListPack, ProjectEntryListPack and the other server-only members below have no
            /// entry in the client enum.
            /// </summary>
            MemberListPack,
            MemberListComplete,
            AddMember,
            RemoveMember,
            SetMemberPresence,
            SetMemberRole,
            SetMemberAccountType,

            ProjectWhiteboard,
            MutateWhiteboard,

            RoomSubscriberList,
            RoomAddSubscriber,
            RoomRemoveSubscriber,
            RoomChatMessage,

            ProjectEntryListPack,
            ProjectEntryListComplete,
            CreateProjectEntry,
            ProjectEntryTicket,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,
            TrashAsset,
            UntrashAsset,

            CreateAssetRevision,
            RestoreAssetRevision,

            AssetUploadStartedTicket,
            AssetDownloadStart,
            AssetDownloadChunk,
            AssetDownloadUnmodified,
            UpdateAssetSubscriberCamera,

            CreateNode,
            NodeCreatedTicket,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,
            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTextureSize,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            RemoveModelAnimationNodeKeyFrame,

            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            /// <summary>
            /// The client side has three streaming-channel requests, while the server side has this
            /// single member.
            /// </summary>
            MapStreamingChannelData,
            SetMapTileSetId,
            SetMapBlockCuboidAt,
            DuplicateSceneNode,

            AddGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            MutateDocument,

            MutateScript,
            UpdateAssetSubscriberCaret,
            AddPropertyToScript,
            RemovePropertyFromScript,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            ScriptNodeCreatedTicket,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,
            SetSoundRawData,
            SetFontBaseCharacterSize,
            SetFontCharacterOffset
        }
    }
}
