/*
 * Holds a project's metadata, game controls, members and asset/folder entry table, and reads and
 * writes them as one binary stream. The constructor builds empty indexes. Deserialize reads a
 * version byte, then metadata, then controls (or defaults below version 7), then the next entry id
 * and the entry table, and links each entry under its parent folder, into a per-type root list or
 * into the trash list. Serialize writes the same sequence at the current version. Entry, control
 * and member ids come from counters that throw at ushort.MaxValue, and members are loaded by a
 * separate DeserializeMembers call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace CraftStudioCommon
{
    public class Project
    {
        public const int MaxNameLength = 100;
        public const int MaxDescriptionLength = 500;
        public const ushort CurrentScriptAPIVersion = 5;
        /// <summary>
        /// Deserialize rejects any stream whose leading version byte is above this; reading gates
        /// fields on versions 3, 6, 7, 8 and 9.
        /// </summary>
        public const byte CurrentFormatVersion = 9;

        public enum ProjectMembershipPolicy
        {
            MembershipRequest,
            InviteOnly,
            Open
        }

        public readonly Guid GUID;
        public ProjectType Type;
        public string Name;
        public string Description;
        /// <summary>
        /// Stays at ushort.MaxValue when metadata below format 6 is read, because that field is
        /// then skipped.
        /// </summary>
        public ushort StartupSceneId = ushort.MaxValue;
        public ushort ScriptAPIVersion = CurrentScriptAPIVersion;
        public ProjectMembershipPolicy MembershipPolicy;
        public ProjectMember.MemberRole DefaultMemberRole = ProjectMember.MemberRole.Member;

        public ushort OnlineMembers = 0;

        public Dictionary<ushort, GameControl> GameControlsById { get; private set; }
        public List<GameControl> GameControls { get; private set; }
        /// <summary>
        /// Restored verbatim from the stream by DeserializeControls rather than recomputed from the
        /// loaded controls.
        /// </summary>
        public ushort muiNextControlId = 0;

        // "New member tracking mechanism"
        // ======
        public Dictionary<ushort, ProjectMember> MembersById { get; private set; }
        public Dictionary<string, ProjectMember> MembersByName { get; private set; }
        /// <summary>
        /// Unlike the control counter, this is recomputed from the highest loaded member id in
        /// DeserializeMembers.
        /// </summary>
        private ushort muiNextMemberId = 0;
        // ======

        // "New assets tracking mechanism"
        // ======
        public Dictionary<ushort, ProjectEntry> EntriesById { get; private set; }
        /// <summary>
        /// The constructor creates one list per ProjectEntryType value, so Deserialize can index by
        /// entry.Type without a missing key.
        /// </summary>
        public Dictionary<ProjectEntryType, List<ProjectEntry>> RootEntriesByType { get; private set; }
        /// <summary>
        /// Trashed assets live here instead of in the folder tree, yet they also stay in
        /// EntriesById.
        /// </summary>
        public List<ProjectAssetEntry> TrashedAssetEntries { get; private set; }
        private ushort muiNextEntryId = 0;
        // ======

        public Project(Guid _guid, bool _bNew)
        {
            GUID = _guid;
            Description = string.Empty;

            // Set count of online members to 0
            OnlineMembers = 0;

            GameControlsById = new Dictionary<ushort, GameControl>();
            GameControls = new List<GameControl>();
            // Only new projects get defaults here; Deserialize sets controls itself, from the
            // stream or from defaults for formats below 7.
            if (_bNew)
                SetupDefaultGameControls();

            MembersById = new Dictionary<ushort, ProjectMember>();
            MembersByName = new Dictionary<string, ProjectMember>();

            // Setup entries table
            EntriesById = new Dictionary<ushort, ProjectEntry>();
            RootEntriesByType = new Dictionary<ProjectEntryType, List<ProjectEntry>>();
            foreach (ProjectEntryType type in Enum.GetValues(typeof(ProjectEntryType)).Cast<ProjectEntryType>()) RootEntriesByType[type] = new List<ProjectEntry>();
            TrashedAssetEntries = new List<ProjectAssetEntry>();
        }

        #region Game Controls

        // Creates the default local project controls.
        private void SetupDefaultGameControls()
        {
            GameControls.Clear();
            GameControlsById.Clear();
            // Resetting the counter gives the defaults ids 0, 1 and 2, in the order Horizontal,
            // Vertical, Fire.
            muiNextControlId = 0;

            var horizontalControl = new GameControl(GetNextControlId(), "Horizontal");
            horizontalControl.Type = GameControl.ControlType.Axis;
            horizontalControl.Source = GameControl.ControlSource.Keyboard;
            horizontalControl.PositiveKey = Keys.D;
            horizontalControl.NegativeKey = Keys.A;
            GameControlsById[horizontalControl.Id] = horizontalControl;
            GameControls.Add(horizontalControl);

            var verticalControl = new GameControl(GetNextControlId(), "Vertical");
            verticalControl.Type = GameControl.ControlType.Axis;
            verticalControl.Source = GameControl.ControlSource.Keyboard;
            verticalControl.PositiveKey = Keys.W;
            verticalControl.NegativeKey = Keys.S;
            GameControlsById[verticalControl.Id] = verticalControl;
            GameControls.Add(verticalControl);

            var fireControl = new GameControl(GetNextControlId(), "Fire");
            fireControl.Type = GameControl.ControlType.Button;
            fireControl.Source = GameControl.ControlSource.MouseButton;
            fireControl.PositiveButtonIndex = 0;
            GameControlsById[fireControl.Id] = fireControl;
            GameControls.Add(fireControl);
        }

        public void SerializeControls(dynamic _writer)
        {
            // Save next possible control id
            _writer.Write(muiNextControlId);

            // The count is cast to ushort, so the format holds at most 65535 controls.
            _writer.Write((ushort)GameControlsById.Count);
            // Controls are written in dictionary enumeration order, not in GameControls list
            // order.
            foreach (var kvp in GameControlsById) kvp.Value.Serialize(_writer);
        }

        public void DeserializeControls(dynamic _reader, ushort _uiProjectFormatVersion)
        {
            // Also deserialize the next possible control id
            muiNextControlId = _reader.ReadUInt16();

            ushort uiCountOfControls = _reader.ReadUInt16();
            for (ushort i = 0; i < uiCountOfControls; i++)
            {
                // Each control is read with GameControl's own current format version, so the
                // stream must hold controls in that layout.
                GameControl control = GameControl.Deserialize(_reader, GameControl.CurrentFormatVersion);
                GameControls.Add(control);
                // A duplicate id overwrites the dictionary slot, but the list keeps both controls.
                GameControlsById[control.Id] = control;
            }
        }
        #endregion Game Controls

        #region Serialize/Deserialize

        // "New member tracking mechanism"
        // ======
        public void DeserializeMembers(BinaryReader _reader)
        {
            // Read project member format version and the member table
            byte ubMemberFormatVersion = _reader.ReadByte();
            ushort uiCountOfMembers = _reader.ReadUInt16();

            // The next id is one past the highest loaded id: ids 0, 3 and 7 give 8. With no
            // members the maximum stays 0, so the next id is 1. A maximum of ushort.MaxValue pins
            // the counter there instead of wrapping to 0, so GetNextMemberId then throws.
            ushort uiMaximumUsedId = 0;
            for (ushort i = 0; i < uiCountOfMembers; i++)
            {
                // Deserialize single member
                var member = ProjectMember.Deserialize(_reader, false, ubMemberFormatVersion);

                // Check against maximum used id
                if (member.Id > uiMaximumUsedId)
                    uiMaximumUsedId = member.Id;

                // Link them to this
                MembersById[member.Id] = member;
                // A duplicate username replaces the earlier member in this index, while both stay
                // in MembersById if their ids differ.
                MembersByName[member.Username] = member;
            }

            // Use next id
            if (uiMaximumUsedId < ushort.MaxValue)
                muiNextMemberId = (ushort)(uiMaximumUsedId + 1);
            // Or no new member possible
            else
                muiNextMemberId = ushort.MaxValue;
        }
        // ======

        public static Project Deserialize(Guid _projectGuid, BinaryReader _reader)
        {
            // Read project format version
            byte ubProjFormatVersion = _reader.ReadByte();
            // Newer versions throw NotSupportedException; older ones load with the missing fields
            // left at defaults.
            if (ubProjFormatVersion > CurrentFormatVersion) throw new NotSupportedException();
            // Passing false skips the default controls, because controls are set below from the
            // stream or from the old-format defaults.
            var project = new Project(_projectGuid, false);

            // Read metadata which is standard over all versions
            project.DeserializeMetadata(_reader, ubProjFormatVersion);

            // New from version 7: Read controls
            if (ubProjFormatVersion >= 7)
                project.DeserializeControls(_reader, ubProjFormatVersion);
            else
                project.SetupDefaultGameControls();

            // Read next possible entry id
            project.muiNextEntryId = _reader.ReadUInt16();

            // Now read assets directory
            ushort uiCountOfEntries = _reader.ReadUInt16();
            // Entries are read in stream order. A child's parent must already be in EntriesById,
            // or the lookup throws KeyNotFoundException. A parent that is not a ProjectFolderEntry
            // throws InvalidCastException.
            for (ushort currentEntryIndex = 0; currentEntryIndex < uiCountOfEntries; currentEntryIndex++)
            {
                var entry = ProjectEntry.Deserialize(_reader, ubProjFormatVersion);

                // Every entry, trashed or not, is indexed by id.
                project.EntriesById[entry.Id] = entry;

                // Entries that are not trashed go below their parent folder or into the root index
                var assetEntry = entry as ProjectAssetEntry;
                // Entries that are not ProjectAssetEntry never go to the trash list.
                if (assetEntry == null || !assetEntry.IsTrashed)
                {
                    // A ParentId of ushort.MaxValue marks a root-level entry.
                    if (entry.ParentId != ushort.MaxValue)
                        ((ProjectFolderEntry)project.EntriesById[entry.ParentId]).Children.Add(entry);
                    else
                        project.RootEntriesByType[entry.Type].Add(entry);
                }

                // Trashed assets are kept in their own list
                else
                    project.TrashedAssetEntries.Add((ProjectAssetEntry)entry);
            }

            return project;
        }

        /// <summary>
        /// Always writes CurrentFormatVersion, so a project loaded from an older format is saved in
        /// the current layout. The EntriesById count written below must match the number of entries
        /// written through the root trees plus the trash list, or Deserialize will read the wrong
        /// number.
        /// </summary>
        public void Serialize(BinaryWriter _writer)
        {
            // Write project format version
            _writer.Write(CurrentFormatVersion);

            // Serialize project metadata
            SerializeMetadata(_writer);

            // New from version 7: Serialize controls
            SerializeControls(_writer);

            // Write next possible entry id
            _writer.Write(muiNextEntryId);

            // Write total number of entries
            _writer.Write((ushort)EntriesById.Count);

            // Now recursively write all root entries (thus the whole table)
            foreach (var rootSet in RootEntriesByType.Values)
                foreach (var rootEntry in rootSet) rootEntry.Serialize(_writer, true);

            // Write all trashed assets linearly as well
            foreach (var trashedAsset in TrashedAssetEntries) trashedAsset.Serialize(_writer, true);
        }

        /// <summary>
        /// Takes a dynamic writer, so any object with matching Write overloads works, and the field
        /// order must stay in step with DeserializeMetadata.
        /// </summary>
        public void SerializeMetadata(dynamic _writer)
        {
            // Enums are stored as single bytes.
            _writer.Write((byte)Type);
            _writer.Write(Name);
            _writer.Write(StartupSceneId);
            _writer.Write(ScriptAPIVersion);
            _writer.Write((byte)MembershipPolicy);
            _writer.Write((byte)DefaultMemberRole);
            _writer.Write(Description);
        }

        /// <summary>
        /// Fields missing in older formats keep their prior values: StartupSceneId stays
        /// ushort.MaxValue below 6, while MembershipPolicy stays MembershipRequest (its zero value)
        /// and DefaultMemberRole stays Member below 3. Description stays empty below 9.
        /// </summary>
        public void DeserializeMetadata(dynamic _reader, ushort _uiFormatVersion)
        {
            Type = (ProjectType)_reader.ReadByte();
            Name = _reader.ReadString();
            if (_uiFormatVersion >= 6) StartupSceneId = _reader.ReadUInt16();
            // Below format 8 this is set to 0 explicitly, not left at CurrentScriptAPIVersion.
            ScriptAPIVersion = _uiFormatVersion >= 8 ? _reader.ReadUInt16() : (ushort)0;
            if (_uiFormatVersion >= 3)
            {
                MembershipPolicy = (ProjectMembershipPolicy)_reader.ReadByte();
                DefaultMemberRole = (ProjectMember.MemberRole)_reader.ReadByte();
            }
            if (_uiFormatVersion >= 9) Description = _reader.ReadString();
        }

        #endregion Serialize/Deserialize

        #region Entries

        // "New assets tracking mechanism"
        // Generates a new id for an asset or a folder
        // ======
        public ushort GetNextEntryId()
        {
            // Post-increment returns the current value and then advances it: a counter at 4
            // returns 4 and leaves 5. ushort.MaxValue itself is never issued, so 65534 is the last
            // id.
            if (muiNextEntryId < ushort.MaxValue) return muiNextEntryId++;
            else throw new InvalidOperationException("Maximum entry count has been reached. Can't create new project entry.");
        }
        // ======

        #endregion

        #region Control IDs

        /// <summary>
        /// Generates a new id for a game control.
        /// </summary>
        public ushort GetNextControlId()
        {
            // Same scheme as entry ids: the value is returned before the increment, and the call
            // throws once the counter reaches ushort.MaxValue.
            if (muiNextControlId < ushort.MaxValue)
                return muiNextControlId++;
            else
                throw new InvalidOperationException("Maximum game control count has been reached. Can't create new game control.");
        }

        /// <summary>
        /// Generates a new id for a member/user.
        /// </summary>
        public ushort GetNextMemberId()
        {
            // After DeserializeMembers this starts one past the highest loaded id, and it throws
            // once ushort.MaxValue is reached.
            if (muiNextMemberId < ushort.MaxValue)
                return muiNextMemberId++;
            else
                throw new InvalidOperationException("Maximum member count has been reached. Can't add new project member to project.");
        }
        #endregion
    }
}
