using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BulletSharp;
using CraftStudioRuntime.InGame.Components;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Lidgren.Network;
using NLua;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using CraftStudioCommon;
using Component = CraftStudioRuntime.InGame.Components.Component;
using Node = CraftStudioCommon.ProjectData.Node<CraftStudioCommon.ProjectData.SceneNode>;

namespace CraftStudioRuntime.InGame
{
    /// <summary>
    /// This class implements the CraftStudio Lua Runtime API.
    /// </summary>
    internal partial class ScriptAPI
    {
        #region DSL Wrappers

        /// <summary>
        /// Different types of value that can be stored inside network
        /// messages. See <see cref="ReadLuaTable"/> for more information.
        /// </summary>
        public enum NetworkMessageArgType
        {
            /// <summary>
            /// Specifies the string type.
            /// </summary>
            String,

            /// <summary>
            /// Specifies the number type.
            /// </summary>
            Number,

            /// <summary>
            /// Specifies the boolean type.
            /// </summary>
            Boolean,

            /// <summary>
            /// Specifies the table type.
            /// </summary>
            Table
        }

        /// <summary>
        /// Defines the kind of message to send to a network sync.
        /// </summary>
        public enum NetworkMessageSide
        {
            /// <summary>
            /// Specifies the message should be send to a or some players.
            /// </summary>
            Players,

            /// <summary>
            /// Specifies the message should be send to the server.
            /// </summary>
            Server,

            /// <summary>
            /// Specifies the message should be send to a or some players if
            /// the peer is a server. Specifies the message should be send to
            /// the server if the peer is a player.
            /// </summary>
            Any
        };

        /// <summary>
        /// Defines how the response of a web request is handed back.
        /// </summary>
        public enum WebRequestResponseType
        {
            /// <summary>
            /// Specifies the response is plain text.
            /// </summary>
            Text,

            /// <summary>
            /// Specifies the response is JSON.
            /// </summary>
            JSON
        }

        /// <summary>
        /// Regex to confirm valid identifier characters
        /// </summary>
        static Regex sIdentifierRegex = new Regex(@"^[A-Za-z][A-Za-z0-9_]*\z");

        /// <summary>
        /// Read a Lua table from a network stream. Each entry of the table
        /// has a number or string key and a string, number, boolean or nested
        /// table value.
        /// </summary>
        /// <param name="_reader">The reader to read the table from.</param>
        /// <param name="_bSmallTables">whether to read the sizes of the tables
        /// in, or to assume they will be small.</param>
        /// <returns>The table read from the message.</returns>
        /// <exception cref="NotSupportedException">Thrown when the table contains
        /// invalid types.</exception>
        public LuaTable ReadLuaTable(dynamic _reader, bool _bSmallTables)
        {
            LuaTable result = Lua.NewTable();
            uint uiEntryCount = (_bSmallTables) ? _reader.ReadByte() : _reader.ReadUInt32();

            // Nested tables are read depth first; the enclosing tables and
            // their remaining entry counts are kept on an explicit stack.
            Stack<KeyValuePair<LuaTable, uint>> pending = new Stack<KeyValuePair<LuaTable, uint>>();
            LuaTable current = result;
            uint uiRemaining = uiEntryCount;
            while (true)
            {
                if (uiRemaining == 0)
                {
                    if (pending.Count == 0)
                    {
                        break;
                    }
                    KeyValuePair<LuaTable, uint> parent = pending.Pop();
                    current = parent.Key;
                    uiRemaining = parent.Value;
                    continue;
                }
                --uiRemaining;

                object key;
                if (_reader.ReadByte() != 0)
                {
                    key = _reader.ReadDouble();
                }
                else
                {
                    key = _reader.ReadString();
                }

                switch ((NetworkMessageArgType) _reader.ReadByte())
                {
                    case NetworkMessageArgType.String:
                        current[key] = _reader.ReadString();
                        break;

                    case NetworkMessageArgType.Number:
                        current[key] = _reader.ReadDouble();
                        break;

                    case NetworkMessageArgType.Boolean:
                        current[key] = _reader.ReadBoolean();
                        break;

                    case NetworkMessageArgType.Table: // Deserialization of nested tables
                        LuaTable nested = Lua.NewTable();
                        current[key] = nested;
                        pending.Push(new KeyValuePair<LuaTable, uint>(current, uiRemaining));
                        current = nested;
                        uiRemaining = (_bSmallTables) ? _reader.ReadByte() : _reader.ReadUInt32();
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }
            return result;
        }

        /// <summary>
        /// Sends a message to one or several players or the server. When
        /// send to a specific player, it will search for the script
        /// associated to the network sync <code>_self</code> on the other end,
        /// then send the message to it. Other parameters are optional.
        /// </summary>
        /// <param name="_self">The Lua instance of the network sync component
        /// which will send the message (ie. the Lua call <code>self</code>
        /// inside of a Lua script). Automatically provided by the SCE run-time
        /// when called from inside a script.</param>
        /// <param name="_strMethodName">The name of the method to call on
        /// the target's instance.</param>
        /// <param name="_args">Arguments to pass to the callee's Lua instance.
        /// This table can't contain values of types other than string, double,
        /// bool or LuaTable and can be nested.
        /// <remarks>
        /// This parameter can only contain contiguous indices and the first is
        /// at index of 1.
        /// </remarks>
        /// <remarks>
        /// This parameter is optional.
        /// </remarks>
        /// </param>
        /// <param name="_recipients">List of recipient that this message will
        /// be send to.</param>
        /// <param name="_method">The method with which to send the message
        /// (reliable, unreliable, or ordered).</param>
        /// <param name="_channel">The network channel through which to send
        /// this message. Defaults to 0.</param>
        /// <exception cref="InvalidOperationException">Thrown when the network
        /// sync instance has not been set up with
        /// <see cref="NetworkSync.SetSideAndPlugin"/>Â or if this method is not
        /// called on a server when targeting strictly other players.</exception>
        /// <exception cref="ArgumentException">Thrown when the array contains
        /// tables with non contiguous indices, or when it contains values of
        /// unsupported types.</exception>
        public void NetworkSyncSendMessageToPlayers(LuaTable _self, string _strMethodName,
                                                    LuaTable _args = null, LuaTable _recipients = null,
                                                    NetDeliveryMethod _method = NetDeliveryMethod.ReliableOrdered,
                                                    int _channel = 0)
        {


            Components.NetworkSync networkSync = (Components.NetworkSync) _self["inner"];
            _self.Dispose();

            if (networkSync.SyncId == uint.MaxValue)
            {
                throw new InvalidOperationException("Network sync hasn't be set up");
            }
            if (GameInstance.Server == null)
            {
                throw new InvalidOperationException("Can't send message to players when not running a server");
            }

            List<NetConnection> recipients = GameInstance.Server.Connections;
            if (_recipients != null)
            {
                recipients = new List<NetConnection>();
                foreach (KeyValuePair<object, object> recipient in _recipients)
                {
                    // Each value of the table is the id of a player to add
                    // to the recipients list.
                    recipients.Add(GameInstance.NetworkPlayers[(uint) Convert.ToDouble(recipient.Value)].Connection);
                }
                _recipients.Dispose();
            }

            if (recipients.Count == 0)
            {
                return; // No recipient, no need to send message.
            }

            NetOutgoingMessage outMsg = GameInstance.Server.CreateMessage(2048);
            PrepareRemoteMessage(outMsg, networkSync.SyncId, _strMethodName, _args);
            if (_args != null)
            {
                _args.Dispose();
            }

            // This message will trigger a call to ReceiveRemoteMessage on the other end
            GameInstance.Server.SendMessage(outMsg, recipients, _method, _channel);
        }

        /// <summary>
        /// Sends a message to one or several players or the server. When
        /// send to a specific player, it will search for the script
        /// associated to the network sync <code>_self</code> on the other end,
        /// then send the message to it. Other parameters are optional.
        /// </summary>
        /// <param name="_self">The Lua instance of the network sync component
        /// which will send the message (ie. the Lua call <code>self</code>
        /// inside of a Lua script). Automatically provided by the SCE run-time
        /// when called from inside a script.</param>
        /// <param name="_strMethodName">The name of the method to call on
        /// the target's instance.</param>
        /// <param name="_args">Arguments to pass to the callee's Lua instance.
        /// This table can't contain values of types other than string, double,
        /// bool or LuaTable and can be nested.
        /// <remarks>
        /// This parameter can only contain contiguous indices and the first is
        /// at index of 1.
        /// </remarks>
        /// <remarks>
        /// This parameter is optional.
        /// </remarks>
        /// </param>
        /// <param name="_method">The method with which to send the message
        /// (reliable, unreliable, or ordered).</param>
        /// <param name="_channel">The network channel through which to send
        /// this message. Defaults to 0.</param>
        /// <exception cref="InvalidOperationException">Thrown when the network
        /// sync instance has not been set up with
        /// <see cref="NetworkSync.SetSideAndPlugin"/>Â or if this method is not
        /// called from a client or a player which is not connected to the
        /// server.</exception>
        /// <exception cref="ArgumentException">Thrown when the array contains
        /// tables with non contiguous indices, or when it contains values of
        /// unsupported types.</exception>
        public void NetworkSyncSendMessageToServer(LuaTable _self, string _strMethodName, LuaTable _args = null,
                                                   NetDeliveryMethod _method = NetDeliveryMethod.ReliableOrdered,
                                                   int _channel = 0)
        {
            Components.NetworkSync networkSync = (Components.NetworkSync)_self["inner"];
            _self.Dispose();

            if (networkSync.SyncId == uint.MaxValue)
            {
                throw new InvalidOperationException("Network sync hasn't be set up");
            }
            if (GameInstance.Client == null || GameInstance.Client.ConnectionStatus != NetConnectionStatus.Connected)
            {
                throw new InvalidOperationException("Can't send network message to server while disconnected");
            }

            // The message will trigger a call to ReceiveRemoteMessage on the other end
            NetOutgoingMessage outMsg = GameInstance.Client.CreateMessage(2048);
            PrepareRemoteMessage(outMsg, networkSync.SyncId, _strMethodName, _args);
            if (_args != null)
            {
                _args.Dispose();
            }
            GameInstance.Client.SendMessage(outMsg, _method, _channel);
        }

        #endregion
    }
}
