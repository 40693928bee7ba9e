using System.IO;

namespace CraftStudioCommon
{
    /// <summary>
    /// An asset or a folder in a project's entry tree. The folder flag is written first, so
    /// Deserialize can pick the subclass that reads the rest.
    /// </summary>
    public abstract class ProjectEntry
    {
        public const ushort InvalidEntryId = 0xFFFF;

        public ushort Id;
        /// <summary>
        /// ushort.MaxValue means the entry sits at the root.
        /// </summary>
        public ushort ParentId;
        public string Name;
        public ProjectEntryType Type;
        public bool IsLocked;

        public ProjectEntry(ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked)
        {
            Id = _uiId;
            ParentId = _uiParentId;
            Name = _strName;
            Type = _type;
            IsLocked = _bIsLocked;
        }

        protected ProjectEntry()
        {
        }

        public static ProjectEntry Deserialize(BinaryReader _reader, byte _uiFormatVersion)
        {
            if (_reader.ReadByte() != 0)
                return ProjectFolderEntry.Deserialize(_reader, _uiFormatVersion);
            return ProjectAssetEntry.Deserialize(_reader, _uiFormatVersion);
        }

        /// <summary>
        /// Reads what SerializeEntry writes after the folder flag.
        /// </summary>
        public void DeserializeEntry(dynamic _reader, byte _uiFormatVersion)
        {
            Id = _reader.ReadUInt16();
            ParentId = _reader.ReadUInt16();
            Name = _reader.ReadString();
            Type = (ProjectEntryType)_reader.ReadByte();
            IsLocked = _reader.ReadByte() != 0;
        }

        public void SerializeEntry(dynamic _writer, bool _bIsFolder)
        {
            _writer.Write((byte)(_bIsFolder ? 1 : 0));
            _writer.Write(Id);
            _writer.Write(ParentId);
            _writer.Write(Name);
            _writer.Write((byte)Type);
            _writer.Write((byte)(IsLocked ? 1 : 0));
        }

        public abstract void Serialize(dynamic _writer, bool _bRecursive);
    }
}
