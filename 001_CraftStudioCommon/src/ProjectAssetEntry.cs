/*
 * Tracks one project asset's revision list, trash flag and disk-write state on top of the shared
 * ProjectEntry data, and reads and writes that state as a binary record. Deserialize and Serialize
 * must keep the same field order: base entry fields, a trash byte, the next revision ID, a
 * revision count, then each revision ID and name pair. Marking the entry as needing a disk write
 * makes the cached hash stale. The Hash getter will not return a stale value until a new hash is
 * assigned.
 */
using System;
using System.Collections.Generic;
using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon
{
    public class ProjectAssetEntry : ProjectEntry
    {
        public const int MaxRevisionNameLength = 80;

        /// <summary>
        /// Sorted by revision ID, so Serialize writes revisions in ascending ID order; if
        /// Deserialize reads a duplicate ID, the later name overwrites the earlier one.
        /// </summary>
        public SortedDictionary<ushort, String> Revisions;
        protected ushort NextRevisionID;
        public bool IsTrashed;

        private bool mbNeedsWriteToDisk;
        /// <summary>
        /// Server: Indicates if the ProjectEntry (json file or parent directory) has successfully been written to disk
        /// Client: Indicates if the asset has been written to disk
        /// </summary>
        public bool NeedsWriteToDisk
        {
            get { return mbNeedsWriteToDisk; }
            set
            {
                mbNeedsWriteToDisk = value;

                // Only a true value touches the hash; setting false leaves IsHashUpToDate as it
                // was, so a stale hash stays stale until Hash is assigned.
                if (mbNeedsWriteToDisk)
                {
                    IsHashUpToDate = false;
                }
            }
        }

        public bool IsHashUpToDate { get; private set; }

        private byte[] mHash;
        public byte[] Hash
        {
            get
            {
                // IsHashUpToDate starts false, so reading Hash before any assignment throws.
                if (!IsHashUpToDate)
                {
                    throw new InvalidOperationException();
                }

                return mHash;
            }
            set
            {
                mHash = value;
                IsHashUpToDate = true;
            }
        }

        public ProjectAssetEntry(ushort _uiId, ushort _uiParentId, String _strName, ProjectEntryType _type, bool _bIsLocked) 
            : base(_uiId, _uiParentId, _strName, _type, _bIsLocked)
        {
            Revisions = new SortedDictionary<ushort, String>();

            NextRevisionID = 0;

            IsTrashed = false;
        }

        /// <summary>
        /// Only used by Deserialize, which fills the remaining fields from the stream; Revisions is
        /// created here so the read loop can add to it.
        /// </summary>
        private ProjectAssetEntry()
        {
            Revisions = new SortedDictionary<ushort, String>();
        }

        public ushort GetNextRevisionID()
        {
            // Returns the current ID and then advances it, e.g. 0 returns 0 and leaves 1; once the
            // counter reaches ushort.MaxValue every call returns MaxValue without incrementing, so
            // it never wraps to 0.
            if (NextRevisionID == ushort.MaxValue)
                return ushort.MaxValue;

            return NextRevisionID++; //assume that this new asset will be written eventually
        }

        public static ProjectAssetEntry Deserialize(dynamic _reader, byte _uiFormatVersion)
        {
            ProjectAssetEntry asset = new ProjectAssetEntry();
            asset.DeserializeEntry(_reader, _uiFormatVersion);

            asset.IsTrashed = _reader.ReadByte() != 0;
            asset.NextRevisionID = _reader.ReadUInt16();

            ushort nRevisions = _reader.ReadUInt16();
            for (ushort i = 0; i < nRevisions; ++i)
            {
                ushort uiRevision = _reader.ReadUInt16();
                String strName = _reader.ReadString();
                asset.Revisions[uiRevision] = strName;
            }

            return asset;
        }

        public override void Serialize(dynamic _writer, bool _bRecursive)
        {
            // Passes false rather than _bRecursive, so only this entry's own fields are written
            // before the asset-specific ones.
            SerializeEntry(_writer, false);

            _writer.Write((byte)(IsTrashed ? 1 : 0));
            _writer.Write(NextRevisionID);
            _writer.Write((ushort)Revisions.Count);
            foreach(var revision in Revisions)
            {
                _writer.Write(revision.Key);
                _writer.Write(revision.Value);
            }
        }
    }
}
