/*
 * Describes the nodes of a visual script and reads and writes them as a flat stream of values. A
 * static table maps each node type to a pair of flags and to the ordered list of holes the node
 * carries. Serialize writes the node type name and then one value per hole in that order.
 * Deserialize reads them back in the same order, so the table also fixes the stream layout. Hole
 * types come in two forms: inline values read directly, and pluggable holes that start with a
 * 32-bit node id. Deserialize also takes a format version and turns the names and layouts of older
 * versions into current nodes before filling the holes.
 */
using System;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// One node: its type plus a list of hole values whose count, order and runtime types follow
    /// the table entry for that type. Inline holes hold plain string, double, bool,
    /// BlockOrientation or ScriptNodeEventType values. Every other hole holds an object built by
    /// DeserializeHoleValue, such as ScriptNodeHoleNumber, ScriptNodeHoleVector3 or
    /// ScriptNodeHolePluggable.
    /// </summary>
    public class ScriptNodeData
    {
        /// <summary>
        /// Shared lookup from node type to its info. Entries such as If, SetValue, Print and the
        /// Set nodes pass true then false. Entries such as Compare, GetValue, NumberValue and the
        /// Get nodes pass false then true. Undefined and Event pass false twice. The hole list
        /// order is the order in which Serialize writes and Deserialize reads hole values.
        /// Reordering, inserting or removing a hole therefore changes how existing streams are
        /// read, unless Deserialize gets a matching version branch. For example, Deserialize refers
        /// to the orientation hole of MapSetBlockAt by its index, five.
        /// </summary>
        public static Dictionary<ScriptNodeType, ScriptNodeTypeInfo> sNodeTypeInfos = new Dictionary<ScriptNodeType, ScriptNodeTypeInfo>
        {
            { ScriptNodeType.Undefined, new ScriptNodeTypeInfo(false, false,
                new List<ScriptNodeHoleType>
                {
                })
            },
            { ScriptNodeType.Event, new ScriptNodeTypeInfo(false, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.EventType,
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.If, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.Else, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                })
            },
            { ScriptNodeType.ElseIf, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.While, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.For, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.ForEach, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.Comment, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.BooleanNot, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.BooleanOp, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Boolean,
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.Compare, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.DefineLocalVariable, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.SetValue, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.GetValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.NumberValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.NumberValue,
                })
            },
            { ScriptNodeType.StringValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.BooleanValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.NilValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                })
            },
            { ScriptNodeType.BigFourOp, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.Concatenate, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Expression,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.Vector3NewSingle, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathDegreesRadians, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathMinMax, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.Vector3New, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathRandomFloat, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathRandomInt, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathRoundFloorCeil, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathAtan2, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathCosSinTan, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathClamp, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MathAbs, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.Vector3Length, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.Vector3Normalize, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Normalized, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Cross, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Interpolation, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.Vector3Dot, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Distance, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Angle, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.Vector3Transform, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Quaternion,
                })
            },
            { ScriptNodeType.RayNew, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.RayIntersects, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Ray,
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.PlaneNew, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.QuaternionFromAxisAngle, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.QuaternionSlerp, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Quaternion,
                    ScriptNodeHoleType.Quaternion,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.FindAsset, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.LoadScene, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Scene,
                })
            },
            { ScriptNodeType.AppendScene, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Scene,
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.Instantiate, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                    ScriptNodeHoleType.Scene,
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.FindGameObject, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.CreateGameObject, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.Print, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.Exit, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                })
            },
            { ScriptNodeType.Destroy, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.InputGetAxisValue, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.InputIsButtonDown, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.InputWasButtonJustPressed, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.InputWasButtonJustReleased, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.InputSetMouseVisible, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.InputLockOrUnlockMouse, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.InputGetMousePositionOrDelta, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.ScreenSetSize, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.ScreenGetSize, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                })
            },
            { ScriptNodeType.ScreenSetResizable, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.AudioSetMasterVolume, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.PhysicsSetGravity, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.GameObjectGetParent, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.GameObjectSetName, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.GameObjectGetName, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.GameObjectSetParent, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.GameObjectGetChildren, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.GameObjectFindChild, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.GameObjectGetComponent, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.GameObjectCreateComponent, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.GameObjectGetScriptedBehavior, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Script,
                })
            },
            { ScriptNodeType.GameObjectCreateScriptedBehavior, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Script,
                })
            },
            { ScriptNodeType.GameObjectSendMessage, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.StringValue,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.TransformSetPosition, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformSetOrientation, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Quaternion,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformSetEulerAngles, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformSetLocalScale, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.TransformGetPosition, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformGetOrientation, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformGetEulerAngles, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformGetLocalScale, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                })
            },
            { ScriptNodeType.TransformMove, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.TransformRotate, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformRotateEulerAngles, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                    ScriptNodeHoleType.BooleanValue,
                })
            },
            { ScriptNodeType.TransformLookAt, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.GameObject,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.CameraSetProjectionMode, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.CameraProjectionMode,
                })
            },
            { ScriptNodeType.CameraProjectionMode, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.CameraSetOrthographicScale, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.CameraSetFOV, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.CameraSetRenderViewportPosition, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.CameraSetRenderViewportSize, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.CameraCreateRay, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.CameraComponent,
                    ScriptNodeHoleType.Expression,
                })
            },
            { ScriptNodeType.RendererSetOpacity, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.RendererComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.RendererGetOpacity, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.RendererComponent,
                })
            },
            { ScriptNodeType.ModelRendererSetModel, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                    ScriptNodeHoleType.Model,
                })
            },
            { ScriptNodeType.ModelRendererGetModel, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                })
            },
            { ScriptNodeType.ModelRendererSetAnimation, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                    ScriptNodeHoleType.ModelAnimation,
                })
            },
            { ScriptNodeType.ModelRendererGetAnimation, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                })
            },
            { ScriptNodeType.ModelRendererSetAnimationTime, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.ModelRendererStartAnimationPlayback, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.ModelRendererStopAnimationPlayback, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                })
            },
            { ScriptNodeType.ModelRendererIsAnimationPlaying, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                })
            },
            { ScriptNodeType.ModelRendererGetBlockTransform, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.ModelRendererComponent,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.MapRendererSetMap, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.MapRendererComponent,
                    ScriptNodeHoleType.Map,
                })
            },
            { ScriptNodeType.MapRendererGetMap, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.MapRendererComponent,
                })
            },
            { ScriptNodeType.MapRendererSetTileSet, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.MapRendererComponent,
                    ScriptNodeHoleType.TileSet,
                })
            },
            { ScriptNodeType.MapRendererGetTileSet, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.MapRendererComponent,
                })
            },
            { ScriptNodeType.TextRendererSetFont, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                    ScriptNodeHoleType.Font,
                })
            },
            { ScriptNodeType.TextRendererGetFont, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                })
            },
            { ScriptNodeType.TextRendererSetText, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.TextRendererGetText, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                })
            },
            { ScriptNodeType.TextRendererSetAlignment, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                    ScriptNodeHoleType.TextAlignment,
                })
            },
            { ScriptNodeType.TextRendererGetAlignment, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                })
            },
            { ScriptNodeType.TextAlignment, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.TextRendererGetTextWidth, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TextRendererComponent,
                    ScriptNodeHoleType.String,
                })
            },
            { ScriptNodeType.PhysicsSetBodyType, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.PhysicsBodyType,
                })
            },
            { ScriptNodeType.PhysicsBodyType, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.StringValue,
                })
            },
            { ScriptNodeType.PhysicsSetMass, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.PhysicsSetFreezePositionOrRotation, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.Boolean,
                    ScriptNodeHoleType.Boolean,
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.PhysicsSetupAsBox, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsSetupAsSphere, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.PhysicsSetupAsCapsule, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.PhysicsSetupAsMap, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Map,
                    ScriptNodeHoleType.TileSet,
                })
            },
            { ScriptNodeType.PhysicsWarpEulerAngles, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsApplyTorqueOrAngularImpulse, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsWarpPosition, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsWarpOrientation, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Quaternion,
                })
            },
            { ScriptNodeType.PhysicsOffsetEulerAngles, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsOffsetOrientation, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Quaternion,
                })
            },
            { ScriptNodeType.PhysicsGetLinearVelocity, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                })
            },
            { ScriptNodeType.PhysicsSetLinearVelocity, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsGetAngularVelocity, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                })
            },
            { ScriptNodeType.PhysicsSetAngularVelocity, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsApplyForceOrImpulse, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsOffsetPosition, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.BooleanValue,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.PhysicsGetAnisotropicFriction, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                })
            },
            { ScriptNodeType.PhysicsSetFriction, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.PhysicsGetFriction, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                })
            },
            { ScriptNodeType.PhysicsSetAnisotropicFriction, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.PhysicsComponent,
                    ScriptNodeHoleType.Vector3,
                })
            },
            { ScriptNodeType.MapGetBlockIDAt, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Map,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MapGetBlockOrientationAt, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Map,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.MapSetBlockAt, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Map,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.Number,
                    ScriptNodeHoleType.MapBlockOrientation,
                })
            },
            { ScriptNodeType.MapBlockOrientation, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.MapBlockOrientationValue,
                })
            },
            { ScriptNodeType.TileSetGetBlockTypeShape, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.TileSet,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.SoundPlay, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Sound,
                })
            },
            { ScriptNodeType.SoundCreateInstance, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.Sound,
                })
            },
            { ScriptNodeType.SoundInstancePlay, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstancePause, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceResume, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceStop, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceGetState, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceSetLoop, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                    ScriptNodeHoleType.Boolean,
                })
            },
            { ScriptNodeType.SoundInstanceGetLoop, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceSetVolume, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.SoundInstanceGetVolume, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceSetPitch, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.SoundInstanceGetPitch, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
            { ScriptNodeType.SoundInstanceSetPan, new ScriptNodeTypeInfo(true, false,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                    ScriptNodeHoleType.Number,
                })
            },
            { ScriptNodeType.SoundInstanceGetPan, new ScriptNodeTypeInfo(false, true,
                new List<ScriptNodeHoleType>
                {
                    ScriptNodeHoleType.SoundInstance,
                })
            },
        };

        /// <summary>
        /// Leaves NodeType at the enum's default value and HoleValues null. Deserialize or
        /// SetupAsEvent has to run before the node is useful. Serialize would fail on the null list
        /// as soon as the stored type has at least one hole.
        /// </summary>
        public ScriptNodeData()
        {
        }

        /// <summary>
        /// Keeps the given list by reference, not a copy, so later changes the caller makes to it
        /// show up in this node. Nothing here checks the values against the type's hole list.
        /// Serialize indexes the list by hole position, so fewer values than holes throws there,
        /// and extra values are never written.
        /// </summary>
        public ScriptNodeData(ScriptNodeType _nodeType, List<object> _lHoleValues)
        {
            NodeType = _nodeType;
            HoleValues = _lHoleValues;
        }

        /// <summary>
        /// Set only by the constructor, Deserialize and SetupAsEvent. Those three also replace
        /// HoleValues, which keeps the type and its values in step.
        /// </summary>
        public ScriptNodeType NodeType { get; private set; }

        /// <summary>
        /// Derived from NodeType on each read rather than stored, so it always matches the current
        /// type.
        /// </summary>
        public ScriptNodeTypeInfo NodeTypeInfo
        {
            // A type with no entry in sNodeTypeInfos makes this indexer throw
            // KeyNotFoundException.
            get { return sNodeTypeInfos[NodeType]; }
        }

        /// <summary>
        /// Each entry lines up by position with the hole type at the same index in the table's list
        /// for NodeType.
        /// </summary>
        public List<object> HoleValues { get; private set; }

        /// <summary>
        /// Splits hole types into the two storage forms. The five listed types return false and are
        /// stored inline as bare values. Any other type returns true and is read as a node id plus
        /// an optional raw value; this includes any member later added to the enum.
        /// DeserializeHoleValue and SerializeHoleValue both branch on this result. A new inline
        /// type must therefore be listed here and also handled in both of their inline switches, or
        /// reading and writing it throws NotSupportedException.
        /// </summary>
        public static bool HoleTypeAcceptsNodePiece(ScriptNodeHoleType _holeType)
        {
            // The listed cases fall through together to a single false, and anything else reaches
            // the final true.
            switch (_holeType)
            {
                case ScriptNodeHoleType.StringValue:
                case ScriptNodeHoleType.NumberValue:
                case ScriptNodeHoleType.BooleanValue:
                case ScriptNodeHoleType.EventType:
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    return false;
            }
            // Covers GameObject, Expression, Number, Vector3, the component types and every other
            // unlisted hole type.
            return true;
        }

        /// <summary>
        /// Rebuilds the node from a reader whose ReadString, ReadUInt32, ReadDouble, ReadByte and
        /// ReadSingle calls are bound at run time through dynamic. It reads the type name and maps
        /// names and layouts from older format versions. It then reads one value per hole in table
        /// order. The version defaults to the current one. Callers reading older data must pass the
        /// version the data was written with, or the older-version branches are skipped and the
        /// stream is misread from the first changed hole on.
        /// </summary>
        public void Deserialize(dynamic _reader, ushort _uiFormatVersion = Script.CurrentFormatVersion)
        {
            // Starts a fresh list, so values from an earlier constructor call or Deserialize are
            // dropped rather than appended to.
            HoleValues = new List<object>();
            // The name is the enum member name Serialize wrote, or for older versions a name that
            // no longer exists as a member and is mapped below.
            string nodeTypeName = _reader.ReadString();
            // Up to UI format version 8, the "If" node was called "Condition".
            if (_uiFormatVersion <= 8 && nodeTypeName == "Condition")
                nodeTypeName = "If";
            // For versions below 11, names such as Add, CompareLessThan and BooleanAnd become the
            // generic BigFourOp, Compare and BooleanOp nodes. The operator symbol is taken from
            // the name and stored as the first hole. Each of these branches reads only the two
            // operands from the stream and returns early, so the table-driven loop and the
            // PhysicsTeleport mapping below are skipped.
            if (_uiFormatVersion < 11)
            {
                // Example: the name Subtract with operands a and b gives NodeType BigFourOp and
                // HoleValues holding the minus sign, then a, then b.
                if (nodeTypeName == "Add" || nodeTypeName == "Subtract" || nodeTypeName == "Multiply" || nodeTypeName == "Divide")
                {
                    // Both operands are read as Expression holes. DeserializeHoleValue builds each
                    // one as a ScriptNodeHolePluggable carrying only a node id, matching the
                    // Expression holes BigFourOp lists.
                    dynamic val1 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    dynamic val2 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    // Set only after both operands are read. The operand layout depends on the
                    // hole type passed in, not on NodeType.
                    NodeType = ScriptNodeType.BigFourOp;
                    // The switch only chooses the operator string. The outer condition already
                    // limits the name to these four cases.
                    switch (nodeTypeName)
                    {
                        case "Add": HoleValues.Add("+"); break;
                        case "Subtract": HoleValues.Add("-"); break;
                        case "Multiply": HoleValues.Add("*"); break;
                        case "Divide": HoleValues.Add("/"); break;
                    }
                    // The operands follow the operator, giving the three holes StringValue,
                    // Expression, Expression that Serialize will later walk in that order.
                    HoleValues.Add(val1);
                    HoleValues.Add(val2);
                    // Returning here keeps the general path from parsing the old name with
                    // Enum.Parse and reading the holes a second time.
                    return;
                }
                else if (nodeTypeName.StartsWith("Compare") && nodeTypeName != "Compare")
                {
                    // Any name that starts with Compare, other than Compare itself, reaches this
                    // branch. The plain Compare name falls through to the general path, which
                    // reads its three holes from the table. Example: CompareGreaterThanOrEqual
                    // with operands a and b gives NodeType Compare and HoleValues holding the
                    // greater-or-equal symbol, then a, then b.
                    dynamic val1 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    dynamic val2 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Expression, _uiFormatVersion);
                    // Compare lists StringValue, Expression, Expression, the same shape the
                    // BigFourOp branch produces.
                    NodeType = ScriptNodeType.Compare;
                    switch (nodeTypeName)
                    {
                        case "CompareEqual": HoleValues.Add("=="); break;
                        case "CompareDifferent": HoleValues.Add("~="); break;
                        case "CompareLessThan": HoleValues.Add("<"); break;
                        case "CompareLessThanOrEqual": HoleValues.Add("<="); break;
                        case "CompareGreaterThan": HoleValues.Add(">"); break;
                        case "CompareGreaterThanOrEqual": HoleValues.Add(">="); break;
                    }
                    // The operands follow the operator to match the Compare hole list:
                    // StringValue, Expression, Expression.
                    HoleValues.Add(val1);
                    HoleValues.Add(val2);
                    // Returning early keeps the general loop from reading Compare's three holes
                    // from the stream, which holds only these two operands.
                    return;
                }
                else if (nodeTypeName == "BooleanAnd" || nodeTypeName == "BooleanOr")
                {
                    // The operands are read as Boolean holes. Each becomes a ScriptNodeHoleBoolean
                    // with an id and a raw value byte, where any nonzero byte means true.
                    dynamic val1 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    dynamic val2 = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
                    // For versions below 8 the operands are still read, which moves the stream
                    // past their bytes. Their id is then set to uint.MaxValue and their raw value
                    // to false, so nothing read for these two holes is kept.
                    if (_uiFormatVersion < 8)
                    {
                        // Assigning through the dynamic val1 binds the NodeId and RawValue setters
                        // at run time on the ScriptNodeHoleBoolean the read returned.
                        val1.NodeId = uint.MaxValue;
                        val1.RawValue = false;
                        val2.NodeId = uint.MaxValue;
                        val2.RawValue = false;
                    }
                    // BooleanOp lists StringValue, Boolean, Boolean, so the word operator goes
                    // first and the two Boolean holes follow it.
                    NodeType = ScriptNodeType.BooleanOp;
                    switch (nodeTypeName)
                    {
                        // Example: BooleanAnd with operands a and b gives NodeType BooleanOp and
                        // HoleValues holding and, then a, then b.
                        case "BooleanAnd": HoleValues.Add("and"); break;
                        case "BooleanOr": HoleValues.Add("or"); break;
                    }
                    HoleValues.Add(val1);
                    HoleValues.Add(val2);
                    return;
                }
            }
            // Applies at every format version. A stream holding the PhysicsTeleport name loads as
            // PhysicsWarpPosition, and its holes are read with that type's PhysicsComponent and
            // Vector3 layout.
            if (nodeTypeName == "PhysicsTeleport")
            {
                nodeTypeName = "PhysicsWarpPosition";
            }
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name with no
            // matching member. Renaming a ScriptNodeType member therefore makes streams holding
            // the earlier name unreadable, unless a mapping like the ones above is added.
            // Serialize writes NodeType.ToString(), so data written by the current code parses
            // back to the same member.
            NodeType = (ScriptNodeType)Enum.Parse(typeof(ScriptNodeType), nodeTypeName);
            // Counts the hole position, so the MapSetBlockAt case can pick out its sixth hole.
            int i = 0;
            // One value is read per hole type, in list order. A type whose list is empty reads
            // nothing beyond its name.
            foreach (ScriptNodeHoleType holeType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                // Before UI format version 10, the orientation of MapSetBlockAt was stored as a number hole.
                if (_uiFormatVersion < 10 && NodeType == ScriptNodeType.MapSetBlockAt && i == 5)
                {
                    // Number is a pluggable type, so this read returns a ScriptNodeHoleNumber: a
                    // node id followed by a double. Its id is carried over to the new hole
                    // unchanged.
                    ScriptNodeHoleNumber beforeConversion = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
                    // Builds the MapBlockOrientation hole that the table now lists at index five,
                    // in place of the number read from the stream.
                    ScriptNodeHoleMapBlockOrientation afterConversion = new ScriptNodeHoleMapBlockOrientation();
                    afterConversion.NodeId = beforeConversion.NodeId;
                    // The raw number is cast to int, then to byte, then to BlockOrientation. For
                    // example, 2.0 becomes an orientation with underlying value 2.
                    afterConversion.RawValue = (BlockOrientation)(byte)(int)beforeConversion.RawValue;
                    HoleValues.Add(afterConversion);
                }
                else
                {
                    // For every other hole the table's type decides the layout, and the version is
                    // passed on for the Quaternion and EventType cases.
                    HoleValues.Add(DeserializeHoleValue(_reader, holeType, _uiFormatVersion));
                }
                // Advanced for every hole, including the converted one, so the index keeps
                // matching the table position.
                i++;
            }
        }

        /// <summary>
        /// Writes the type name, then each hole value in table order. No format version is written
        /// here. Names from older versions are never produced, so the output always uses the
        /// current layout. HoleValues must have at least as many entries as the type's hole list,
        /// and each entry must have the runtime type that SerializeHoleValue casts it to for its
        /// hole.
        /// </summary>
        public void Serialize(dynamic _writer)
        {
            // The enum member name is the form Deserialize turns back into the type with
            // Enum.Parse.
            _writer.Write(NodeType.ToString());
            byte i = 0;
            // The same list that Deserialize walks, so values come back in the order they are
            // written.
            foreach (ScriptNodeHoleType holeType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                // Each value is paired by position with the hole type at the same index.
                SerializeHoleValue(_writer, holeType, HoleValues[i]);
                i++;
            }
        }

        /// <summary>
        /// Turns this node into an Event node with the two holes the table lists for Event: the
        /// event type and a string. Any earlier type and values are replaced, whatever the node
        /// held before.
        /// </summary>
        public void SetupAsEvent(ScriptNodeEventType _eventType)
        {
            NodeType = ScriptNodeType.Event;
            // A new list is built instead of clearing the old one, so a list the caller passed to
            // the constructor is left untouched.
            List<object> lHoleValues = new List<object>();
            // Fills the EventType hole. Serialize writes it as its member name.
            lHoleValues.Add(_eventType);
            // Fills the StringValue hole with an empty string, so Serialize writes a zero-length
            // string for it.
            lHoleValues.Add(string.Empty);
            HoleValues = lHoleValues;
        }

        /// <summary>
        /// Reads one hole value. Its layout depends on the hole type and, for Quaternion and
        /// EventType, on the format version. Pluggable types start with a 32-bit node id followed
        /// by a type-specific raw value, if there is one. Inline types are read as the bare value.
        /// Inline results come back boxed as string, double, bool, BlockOrientation or
        /// ScriptNodeEventType, the types SerializeHoleValue casts back to when writing.
        /// </summary>
        public static object DeserializeHoleValue(dynamic _reader, ScriptNodeHoleType _holeType, ushort _uiFormatVersion = Script.CurrentFormatVersion)
        {
            // Decides whether the value is preceded by a node id, using the same split
            // SerializeHoleValue uses when writing.
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                // The id is always read first, even for types that carry nothing after it.
                dynamic id = _reader.ReadUInt32();
                switch (_holeType)
                {
                    case ScriptNodeHoleType.String:
                        // The id is followed by a length-prefixed string read with ReadString.
                        return new ScriptNodeHoleString { NodeId = id, RawValue = _reader.ReadString() };
                    case ScriptNodeHoleType.Number:
                        // The id is followed by an eight-byte double.
                        return new ScriptNodeHoleNumber { NodeId = id, RawValue = _reader.ReadDouble() };
                    case ScriptNodeHoleType.Boolean:
                        // The id is followed by one byte. Any nonzero byte means true: a byte of 2
                        // reads as true and is later written back as 1.
                        return new ScriptNodeHoleBoolean { NodeId = id, RawValue = (_reader.ReadByte() != 0) };
                    case ScriptNodeHoleType.Vector3:
                        // C# evaluates constructor arguments left to right, so the three singles
                        // fill X, Y and Z in the order they appear in the stream.
                        Microsoft.Xna.Framework.Vector3 vector = new Microsoft.Xna.Framework.Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
                        return new ScriptNodeHoleVector3 { NodeId = id, RawValue = vector };
                    case ScriptNodeHoleType.Quaternion:
                        // From version 6 the id is followed by four singles, which fill X, Y, Z
                        // and W in read order. Below version 6 only the id is read and this code
                        // sets no RawValue. Reading four floats there would consume bytes that
                        // belong to the next hole.
                        if (_uiFormatVersion >= 6)
                        {
                            Microsoft.Xna.Framework.Quaternion quaternion = new Microsoft.Xna.Framework.Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
                            return new ScriptNodeHoleQuaternion { NodeId = id, RawValue = quaternion };
                        }
                        else
                        {
                            return new ScriptNodeHoleQuaternion { NodeId = id };
                        }
                    case ScriptNodeHoleType.MapBlockOrientation:
                        // The id is followed by one byte, cast directly to BlockOrientation
                        // without a range check.
                        return new ScriptNodeHoleMapBlockOrientation { NodeId = id, RawValue = (BlockOrientation)_reader.ReadByte() };
                    case ScriptNodeHoleType.TextAlignment:
                        // Text alignment, camera projection mode and physics body type all store
                        // their raw value as a string after the id.
                        return new ScriptNodeHoleTextAlignment { NodeId = id, RawValue = _reader.ReadString() };
                    case ScriptNodeHoleType.CameraProjectionMode:
                        return new ScriptNodeHoleCameraProjectionMode { NodeId = id, RawValue = _reader.ReadString() };
                    case ScriptNodeHoleType.PhysicsBodyType:
                        return new ScriptNodeHolePhysicsBodyType { NodeId = id, RawValue = _reader.ReadString() };
                    // Types such as GameObject, Scene and Expression carry only a node id, with no
                    // raw value.
                    default:
                        return new ScriptNodeHolePluggable { NodeId = id };
                }
            }
            else
            {
                // Inline values have no id in front; the stream holds just the value.
                switch (_holeType)
                {
                    // A length-prefixed string, as also used for operator symbols and event
                    // strings.
                    case ScriptNodeHoleType.StringValue: return _reader.ReadString();
                    // An eight-byte double, read back as a boxed double.
                    case ScriptNodeHoleType.NumberValue: return _reader.ReadDouble();
                    // One byte, where any nonzero value is true.
                    case ScriptNodeHoleType.BooleanValue: return _reader.ReadByte() != 0;
                    // One byte cast to BlockOrientation, the same encoding as the pluggable
                    // orientation hole minus its id.
                    case ScriptNodeHoleType.MapBlockOrientationValue: return (BlockOrientation)_reader.ReadByte();
                    // From version 5 the event type is stored as its member name, which Enum.Parse
                    // turns back into the enum and rejects with ArgumentException if unknown.
                    // Below version 5 it is a single byte cast to the enum without a range check.
                    // For example, byte 3 gives the member whose underlying value is 3.
                    case ScriptNodeHoleType.EventType:
                        if (_uiFormatVersion >= 5)
                            return Enum.Parse(typeof(ScriptNodeEventType), _reader.ReadString());
                        return (ScriptNodeEventType)_reader.ReadByte();
                    default:
                        // Reached only by a type that HoleTypeAcceptsNodePiece treats as inline
                        // but this switch does not list. The five current inline types are all
                        // handled above.
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Writes one hole value, mirroring DeserializeHoleValue. Pluggable holes hand the work to
        /// the hole object's own Serialize. The reading side expects a 32-bit id followed by that
        /// type's raw value, so the two have to agree. Inline values are unboxed to the exact type
        /// DeserializeHoleValue returns. A value of another type, such as a boxed int in a
        /// NumberValue hole, throws InvalidCastException.
        /// </summary>
        public static void SerializeHoleValue(dynamic _writer, ScriptNodeHoleType _holeType, object _holeValue)
        {
            // Chooses the branch with the same test used when reading, so the id prefix is written
            // exactly where it is expected.
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                ((ScriptNodeHolePluggable)_holeValue).Serialize(_writer);
            }
            else
            {
                // Each case writes only the bare value, matching the inline branch of
                // DeserializeHoleValue.
                switch (_holeType)
                {
                    // Written as a length-prefixed string, the form ReadString expects.
                    case ScriptNodeHoleType.StringValue: _writer.Write((string)_holeValue); break;
                    // The cast unboxes the value, so it must be a boxed double and not another
                    // numeric type.
                    case ScriptNodeHoleType.NumberValue: _writer.Write((double)_holeValue); break;
                    // True is written as byte 1 and false as byte 0. Any nonzero byte reads back
                    // as true.
                    case ScriptNodeHoleType.BooleanValue: _writer.Write((byte)((bool)_holeValue ? 1 : 0)); break;
                    // Written as the one byte that DeserializeHoleValue casts back to
                    // BlockOrientation.
                    case ScriptNodeHoleType.MapBlockOrientationValue: _writer.Write((byte)(BlockOrientation)_holeValue); break;
                    // Always written as the member name. A stream written here must be read with a
                    // format version of at least 5, or Deserialize takes the single-byte path
                    // instead.
                    case ScriptNodeHoleType.EventType: _writer.Write(((ScriptNodeEventType)_holeValue).ToString()); break;
                    // Reached only by an inline type this switch does not list. The five current
                    // ones are all handled.
                    default: throw new NotSupportedException();
                }
            }
        }
    }
}
