/*
 * Exposes a game object's network sync component to Lua as "networkSync". A SyncId of
 * uint.MaxValue means no id is registered, and OnDestroy unregisters only a real id, then resets
 * it.
 */
using NLua;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioRuntime.InGame.Components
{
		internal class NetworkSync : Component
		{
				public uint SyncId = uint.MaxValue;

				public NetworkSync(GameObject _obj, CraftStudioCommon.ProjectData.Components.NetworkSync _component) : base(_obj)
				{
					GameObject.LuaSelf["networkSync"] = LuaSelf;
				}

				public override void OnDestroy()
				{
					if (SyncId != uint.MaxValue)
					{
						GameObject.GameInstance.UnregisterNetworkSync(SyncId);
						SyncId = uint.MaxValue;
					}
				}

				public override void Update(float _fElapsedTime)
				{
				}
		}
}
