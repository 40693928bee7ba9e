using System.IO;

namespace CraftStudioCommon
{
    /// <summary>
    /// A user taking part in a project.
    /// </summary>
    public class ProjectMember
    {
        public enum MemberRole : byte
        {
            Member = 0,
        }

        public ushort Id;
        public string Username;

        /// <summary>
        /// Every format version reads the same data, a ushort id then a length-prefixed string. The
        /// keep-state flag and the version are not read.
        /// </summary>
        public static ProjectMember Deserialize(BinaryReader _reader, bool _bKeepTransientState, byte _uiFormatVersion)
        {
            ProjectMember member = new ProjectMember();
            member.Id = _reader.ReadUInt16();
            member.Username = _reader.ReadString();
            return member;
        }
    }
}
