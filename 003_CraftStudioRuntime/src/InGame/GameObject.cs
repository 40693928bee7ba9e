/*
 * A scene node that owns its components. Non-script components are grouped in lists by their exact
 * runtime type, and ScriptedBehavior instances are kept in a separate list. Awake and Update run
 * over the typed components first and the behaviors after them, iterating a copy of the behavior
 * list so that behaviors added or removed during those calls do not break the loop. Destruction
 * happens in two stages: MarkDestructionPending flags the whole subtree so that Update skips it,
 * and OnDestroy destroys the components, then clears the Lua table entries and the references to
 * the game instance and transform.
 */
using System;
using System.Collections.Generic;

using NLua;

using Microsoft.Xna.Framework;

using CraftStudioRuntime.InGame.Components;

namespace CraftStudioRuntime.InGame
{
		internal class GameObject : CraftStudioCommon.ProjectData.Node<GameObject>
		{
				/// <summary>
				/// Runtime objects do not support the node tree's clone path, and any call here
				/// throws.
				/// </summary>
				public override GameObject Clone(CraftStudioCommon.ProjectData.NodeTree<GameObject> _nodeTree, ushort _uiNewNodeId)
				{
						throw new NotSupportedException();
				}

				/// <summary>
				/// Maps type names to component types for GetComponentsByTypeName; an unknown name
				/// throws KeyNotFoundException.
				/// </summary>
				public static Dictionary<string, Type> ComponentTypesByName = new Dictionary<string, Type>() { 
						{ "Transform", typeof(Components.Transform) },
						{ "Camera", typeof(Components.Camera) },
						{ "ModelRenderer", typeof(Components.ModelRenderer) }, 
						{ "MapRenderer", typeof(Components.MapRenderer) },
						{ "TextRenderer", typeof(Components.TextRenderer) },
						{ "Physics", typeof(Components.Physics) },
						{ "NetworkSync", typeof(Components.NetworkSync) },
						{ "ScriptedBehavior", typeof(Components.ScriptedBehavior) }
				};

				public GameInstance GameInstance { get; private set; }

				public LuaTable LuaSelf { get; private set; }

				public Components.Transform Transform { get; private set; }

				/// <summary>
				/// Keyed by GetType(), so a subclass is stored under its own type and is not found
				/// by a lookup on a base type.
				/// </summary>
				private Dictionary<Type, List<Components.Component>> maComponentsByType = new Dictionary<Type, List<Components.Component>>();
				private List<Components.Component> mlBehaviors = new List<Component>();

				public bool PendingForDestruction { get; private set; }

				public GameObject(GameInstance _gameInstance, ushort _uiNodeId, ushort _uiParentNodeId, string _strName) : base(_gameInstance.NodeTree, _uiNodeId, _uiParentNodeId, _strName)
				{
						GameInstance = _gameInstance;
						LuaSelf = GameInstance.ScriptAPI.SetupLuaGameObject(this);
				}

				/// <summary>
				/// Only a Transform sets the Transform property. Adding a second one replaces that
				/// reference, while both stay in the list.
				/// </summary>
				public void AddComponent(Components.Component _component)
				{
						var type = _component.GetType();
						if (type == typeof(Components.ScriptedBehavior))
						{
								mlBehaviors.Add(_component);
						}
						else
						{
								List<Components.Component> lComponents;
								if (!maComponentsByType.TryGetValue(type, out lComponents))
								{
										lComponents = new List<Component>();
										maComponentsByType[type] = lComponents;
								}
								lComponents.Add(_component);
						}

						if (type == typeof(Components.Transform))
						{
								Transform = (Components.Transform)_component;
						}
				}

				public void RemoveComponent(Components.Component _component)
				{
						var type = _component.GetType();
						if (type == typeof(Components.ScriptedBehavior))
						{
								mlBehaviors.Remove(_component);
								return;
						}
					
						List<Components.Component> lComponents;
						if (maComponentsByType.TryGetValue(type, out lComponents))
								lComponents.Remove(_component);
				}

				/// <summary>
				/// Returns the first component of exactly type T. It throws KeyNotFoundException if
				/// none was ever added, which always applies to ScriptedBehavior, and
				/// ArgumentOutOfRangeException if every one was removed.
				/// </summary>
				public T GetComponent<T>() where T : Components.Component
				{
						return (T)maComponentsByType[typeof(T)][0];
				}

				/// <summary>
				/// Never returns null. A missing type gets a fresh empty list, but ScriptedBehavior
				/// gets the live internal list, so changes to it affect this object.
				/// </summary>
				public IList<Components.Component> GetComponents(Type _type)
				{
						if (_type == typeof(Components.ScriptedBehavior))
						{
								return mlBehaviors;
						}

						List<Components.Component> lComponents;
						maComponentsByType.TryGetValue(_type, out lComponents);

						return lComponents ?? new List<Components.Component>();
				}

				public IList<Components.Component> GetComponentsByTypeName(string _strName)
				{
						return GetComponents(ComponentTypesByName[_strName]);
				}

				public void Awake()
				{
						foreach (var lComponents in maComponentsByType.Values)
						{
								foreach (var component in lComponents)
								{
										component.Awake();
								}
						}

						var lBehaviors = new List<Component>(mlBehaviors);
						foreach (var behavior in lBehaviors)
						{
								behavior.Awake();
						}
				}

				/// <summary>
				/// Only the typed components are warmed up; behaviors are not called here.
				/// </summary>
				public void WarmUp()
				{
						foreach (var lComponents in maComponentsByType.Values)
						{
								foreach (var component in lComponents)
								{
										component.WarmUp();
								}
						}
				}

				public void Update(float _fElapsedTime)
				{
						if (PendingForDestruction)
						{
								return;
						}

						foreach (var lComponents in maComponentsByType.Values)
						{
								foreach (var component in lComponents)
								{
										component.Update(_fElapsedTime);
								}
						}

						var lBehaviors = new List<Component>(mlBehaviors);
						foreach (var behavior in lBehaviors)
						{
								behavior.Update(_fElapsedTime);
						}
				}

				/// <summary>
				/// Each component whose ShouldRender returns true is cast to IRenderable, so such
				/// components must implement it. Behaviors are never checked.
				/// </summary>
				public List<CraftStudio.Render.IRenderable> GetRenderablesInFrustum(Matrix _mtxViewProj)
				{
						List<CraftStudio.Render.IRenderable> lRenderables = new List<CraftStudio.Render.IRenderable>();
						foreach (var lComponents in maComponentsByType.Values)
						{
								foreach (var component in lComponents)
								{
										if (component.ShouldRender(_mtxViewProj))
										{
												lRenderables.Add((CraftStudio.Render.IRenderable)component);
										}
								}
						}
						return lRenderables;
				}

				/// <summary>
				/// Recurses through Children, so every descendant is flagged as well.
				/// </summary>
				public void MarkDestructionPending()
				{
						PendingForDestruction = true;

						foreach (var child in Children)
						{
								child.MarkDestructionPending();
						}
				}

				public void OnDestroy()
				{
						foreach (var lComponents in maComponentsByType.Values)
						{
								foreach (var component in lComponents)
								{
										component.OnDestroy();
								}
						}
						maComponentsByType.Clear();

						// Unlike Awake and Update, this loop walks the live list, so a behavior's
						// OnDestroy must not add or remove behaviors on this object.
						foreach (var behavior in mlBehaviors)
						{
								behavior.OnDestroy();
						}
						mlBehaviors.Clear();

						// Clears the "inner" and "transform" entries on the Lua table, so scripts
						// still holding the table no longer reach those values.
						LuaSelf["inner"] = null;
						LuaSelf["transform"] = null;
						LuaSelf = null;
						GameInstance = null;
						Transform = null;
				}

		}
}
