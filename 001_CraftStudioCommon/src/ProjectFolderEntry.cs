/*
 * A project entry for a folder that holds its child entries. Serialize writes the folder's own
 * entry and, when recursive, each child in list order, so a tree is written depth-first with
 * parents first. Deserialize reads only the folder's own fields through DeserializeEntry and
 * returns it with an empty Children list.
 */
using System.Collections.Generic;

namespace CraftStudioCommon {
public class ProjectFolderEntry : ProjectEntry {
    #region Class methods
    public ProjectFolderEntry(ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked) : base(_uiId, _uiParentId, _strName, _type, _bIsLocked) {
        Children = new List<ProjectEntry>();
    }

    /// <summary>
    /// Used only by Deserialize, which fills the fields from the stream afterwards.
    /// </summary>
    private ProjectFolderEntry() {
        Children = new List<ProjectEntry>();
    }

    public static ProjectFolderEntry Deserialize(dynamic _reader, byte _uiFormatVersion) {
        ProjectFolderEntry entry = new ProjectFolderEntry();
        entry.DeserializeEntry(_reader, _uiFormatVersion);
        return entry;
    }

    public override void Serialize(dynamic _writer, bool _bRecursive) {
        SerializeEntry(_writer, true);
        if (_bRecursive) {
            for (int iChildIndex = 0; iChildIndex < Children.Count; iChildIndex++) {
                // Each child recurses with the same flag, so nested folders write their own
                // children too.
                Children[iChildIndex].Serialize(_writer, _bRecursive);
            }
        }
    }
    #endregion

    #region Members
    public List<ProjectEntry> Children;
    #endregion
}


} // End of namespace CraftStudioCommon
