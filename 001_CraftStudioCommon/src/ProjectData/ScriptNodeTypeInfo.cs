/*
 * Describes a script node type: whether it can serve as a statement or as a piece, and which hole
 * types it takes. The values are fixed after construction, but the list is the caller's own
 * instance.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    public class ScriptNodeTypeInfo
    {
        public ScriptNodeTypeInfo(bool _bCanBeUsedAsStatement, bool _bCanBeUsedAsPiece, List<ScriptNodeHoleType> _lHoleTypes)
        {
            this.CanBeUsedAsStatement = _bCanBeUsedAsStatement;
            this.CanBeUsedAsPiece = _bCanBeUsedAsPiece;
            this.HoleTypes = _lHoleTypes;
        }

        public bool CanBeUsedAsStatement { get; private set; }
        public bool CanBeUsedAsPiece { get; private set; }
        public List<ScriptNodeHoleType> HoleTypes { get; private set; }
    }
}
