/*
 * Holds what the runtime keeps for one networked player: its numeric id, its Lidgren connection,
 * its name and whether it is authenticated.
 */
using Lidgren.Network;

namespace CraftStudioRuntime.InGame
{
    internal class NetworkGamePlayer
    {
        public uint PlayerId;
        public NetConnection Connection;
        public string Name;
        public bool IsAuthenticated;

        public NetworkGamePlayer(uint _uiPlayerId, NetConnection _connection, string _strName, bool _bIsAuthenticated)
        {
            PlayerId = _uiPlayerId;
            Connection = _connection;
            Name = _strName;
            IsAuthenticated = _bIsAuthenticated;
        }
    }
}
