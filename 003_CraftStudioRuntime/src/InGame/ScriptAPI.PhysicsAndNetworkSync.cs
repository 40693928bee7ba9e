using System;
using Lidgren.Network;
using NLua;
using BulletSharp;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Quaternion = Microsoft.Xna.Framework.Quaternion;


namespace CraftStudioRuntime.InGame
{
    partial class ScriptAPI
    {
        //note: the functions are responsible for disposing their self parameter
        //if _self is a user data, and it was passed by value, it needs to be disposed
        //apparently you need to cast it before you can check whether it is a user data

        public void PhysicsOffsetOrientation(LuaTable _self, LuaTable _luaQuaternion)
        {
            Components.Physics physicsComponent = (Components.Physics)_self["inner"];
            // The caller passes _self in and this method must dispose it. The inner component is
            // read first, before _self is disposed.
            _self.Dispose();

            Quaternion qBodyOrientation = physicsComponent.GameObject.Transform.GetGlobalOrientation();
            // The script rotation is multiplied on the left, so it is applied after the current
            // orientation as a world-space rotation.
            qBodyOrientation = UnpackLuaQuaternion(_luaQuaternion) * qBodyOrientation;
            physicsComponent.GameObject.Transform.SetGlobalOrientation(qBodyOrientation);
            // The body is warped to the transform that was just set, so physics picks up the new
            // orientation instead of overwriting it on the next step.
            physicsComponent.WarpToGameObjectTransform();
        }

        // Physics.SetFriction(self, fFriction)
        public void PhysicsSetFriction(LuaTable _self, float _fFriction)
        {
            Components.Physics physics = (Components.Physics)_self["inner"];
            _self.Dispose();
            physics.Body.Friction = _fFriction;
            // The body is activated so that a sleeping body reacts to the new friction right away.
            physics.Body.Activate();
        }

        // float Physics.GetFriction(self)
        public float PhysicsGetFriction(LuaTable _self)
        {
            Components.Physics physics = (Components.Physics)_self["inner"];
            _self.Dispose();
            return physics.Body.Friction;
        }

        // Physics.SetAnisotropicFriction(self, friction)
        public void PhysicsSetAnisotropicFriction(LuaTable _self, LuaTable _luaFriction)
        {
            Components.Physics physics = (Components.Physics)_self["inner"];
            _self.Dispose();
            Vector3 friction = UnpackLuaVector3(_luaFriction);
            physics.Body.AnisotropicFriction = friction;
            physics.Body.Activate();
        }

        //local friction Physics.GetAnisotropicFriction(self)
        public LuaTable PhysicsGetAnisotropicFriction(LuaTable _self)
        {
            Components.Physics physics = (Components.Physics)_self["inner"];
            _self.Dispose();
            return CreateLuaVector3(physics.Body.AnisotropicFriction, true);
        }

        //Physics.CreateHingeJoint(self, other_physics, anchor_self, anchor_other, axis_self, axis_other)
        public void PhysicsCreateHingeJoint(LuaTable _self, LuaTable _other, LuaTable _anchorSelf, LuaTable _anchorOther, LuaTable _axisSelf, LuaTable _axisOther)
        {
            Components.Physics physics = (Components.Physics)_self["inner"];
            _self.Dispose();

            Components.Physics otherPhysics = (Components.Physics)_other["inner"];
            _other.Dispose();

            Vector3 vAnchorSelf = UnpackLuaVector3(_anchorSelf);
            Vector3 vAnchorOther = UnpackLuaVector3(_anchorOther);

            Vector3 vAxisSelf = UnpackLuaVector3(_axisSelf);
            Vector3 vAxisOther = UnpackLuaVector3(_axisOther);

            // Each call adds a new constraint to the world, so calling it twice gives two hinges
            // between the same bodies.
            GameInstance.PhysicsWorld.AddConstraint(new HingeConstraint(physics.Body, otherPhysics.Body, vAnchorSelf, vAnchorOther, vAxisSelf, vAxisOther));
        }

        //NetworkSync.SetupSynchronisation(self, id)
        public void NetworkSyncSetup(LuaTable _self, uint _id)
        {
            Components.NetworkSync networkSync = (Components.NetworkSync)_self["inner"];
            _self.Dispose();
            // UInt32.MaxValue marks a sync that has not been registered yet. Registering a second
            // time is refused.
            if (networkSync.SyncId != UInt32.MaxValue)
            {
                throw new InvalidOperationException("Network sync was already setup");
            }
            GameInstance.RegisterNetworkSync(networkSync, _id);
        }

        private void PrepareRemoteMessage(NetOutgoingMessage _msg, uint _uiSyncId, string _strMethodName, LuaTable _args)
        {
            //0 byte packet type -> remote method invocation
            _msg.Write((byte)RuntimeMessageType.RemoteMessage);

            _msg.Write(_uiSyncId);

            _msg.Write(_strMethodName);

            if (_args != null)
            {
                WriteLuaTable(_msg, _args, true);
                // WriteLuaTable does not dispose its table, so the caller disposes the args here
                // once they are serialised.
                _args.Dispose();
            }
            else
            {
                // A null argument table is written as a zero count, the same bytes as an empty
                // table, so the receiver cannot tell the two apart.
                _msg.Write((byte)0);
            }
        }

        /// <summary>
        /// Writes the lua table to the writer. The given lua table will NOT be disposed
        /// </summary>
        /// <param name="_writer"></param>
        /// <param name="_table"></param>
        /// <param name="_bSmallTables">if true, the table will be serialized with 1 byte for the table entry count</param>
        private void WriteLuaTable(dynamic _writer, LuaTable _table, bool _bSmallTables)
        {
            // Key and value tags follow this layout: key tag 1 means a double key and 0 a string
            // key; value tags are 0 string, 1 double, 2 bool, 3 nested table. A reader must use
            // the same tags and order.
            int iKeyCount = _table.Keys.Count;
            if (_bSmallTables)
            {
                // In small mode the count is one byte, so 255 keys is the largest size allowed. A
                // table with 256 keys is rejected before anything is written.
                if (iKeyCount > Byte.MaxValue)
                {
                    throw new NotSupportedException("Can't serialize a table woth more than " + Byte.MaxValue + " keys");
                }
                _writer.Write((byte)_table.Keys.Count);
            }
            else
            {
                _writer.Write((uint)_table.Keys.Count);
            }
            foreach (System.Collections.Generic.KeyValuePair<object, object> kvp in _table)
            {
                // Lua numbers arrive as double, or as long for integers such as array indices 1,
                // 2, 3; number keys are all written as 8-byte doubles. Any key that is not a number
                // is cast to string and throws if it is some other type.
                bool bIsNumberKey = kvp.Key is double || kvp.Key is long;
                _writer.Write((byte)(bIsNumberKey ? 1 : 0));
                if (bIsNumberKey)
                {
                    _writer.Write(Convert.ToDouble(kvp.Key));
                }
                else
                {
                    _writer.Write((string)kvp.Key);
                }
                string strValue = (kvp.Value as string);
                if (strValue != null)
                {
                    _writer.Write((byte)NetworkMessageArgType.String);
                    _writer.Write(strValue);
                }
                else if (kvp.Value is double || kvp.Value is long)
                {
                    _writer.Write((byte)NetworkMessageArgType.Number);
                    _writer.Write(Convert.ToDouble(kvp.Value));
                }
                else if (kvp.Value is bool)
                {
                    _writer.Write((byte)NetworkMessageArgType.Boolean);
                    _writer.Write((bool)kvp.Value);
                }
                else if (kvp.Value is LuaTable)
                {
                    _writer.Write((byte)NetworkMessageArgType.Table);
                    // Nested tables reuse the same count width, so in small mode every level is
                    // limited to 255 keys. Nesting has no depth limit, and a table that contains
                    // itself recurses until the stack overflows.
                    WriteLuaTable(_writer, (LuaTable)kvp.Value, _bSmallTables);
                }
                else
                {
                    // A nil value, a function or a userdata value makes this throw partway
                    // through. Bytes already written stay in the message, so the message should be
                    // thrown away.
                    throw new CraftStudioRuntimeException(string.Format("Unsupported parameter type: {0} for key \"{1}\"", kvp.Value.GetType(), kvp.Key));
                }
            }
        }
    }
}
