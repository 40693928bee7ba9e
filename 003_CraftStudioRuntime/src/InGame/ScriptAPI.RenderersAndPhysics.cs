using System;
using System.Linq;

using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioRuntime.InGame.Components;

using NLua;

using Microsoft.Xna.Framework;

namespace CraftStudioRuntime.InGame
{
    /// <summary>
    /// All of the following functions are automatically added to user scripts. They are part of the API available by default in Lua.
    /// </summary>
    partial class ScriptAPI
    {
        #region Camera Functions

        /// <summary>
        /// Extension function of Camera, gets the size of the camera's viewport.
        /// </summary>
        /// <returns>
        /// Viewport size in the form { x = xSize, y = ySize }
        /// </returns>
        public LuaTable CameraGetRenderViewportSize(LuaTable _self)
        {
            // Every extension function reads the wrapped object from the "inner" field and
            // disposes the table handle straight away. The object stays reachable through the
            // local variable.
            Camera camera = (Camera)_self["inner"];
            _self.Dispose();

            LuaTable viewportSize = Lua.NewTable();
            viewportSize["x"] = camera.ViewportSize.X;
            viewportSize["y"] = camera.ViewportSize.Y;
            return viewportSize;
        }

        /// <summary>
        /// Extension function of Camera, creates a ray from the camera in the direction of a position (typically the mouse position) on screen.
        /// </summary>
        /// <param name="_position">2D position on the screen in the form { x = 0.0, y = 0.0 }</param>
        /// <returns>A ray in the form { position = { x = 0.0, y = 0.0, z = 0.0 }, direction = { x = 0.0, y = 0.0, z = 0.0 } }</returns>
        public LuaTable CameraCreateRay(LuaTable _self, LuaTable _position)
        {
            Camera camera = (Camera)_self["inner"];
            _self.Dispose();

            // Lua numbers arrive as double, or as long for integers, so each coordinate is
            // converted to double before truncating to int. A fractional position such as 120.7 becomes pixel 120, and a
            // missing or non-number field throws here.
            Ray ray = camera.ActualCamera.ComputeScreenRay(new Point((int)Convert.ToDouble(_position["x"]), (int)Convert.ToDouble(_position["y"])));
            _position.Dispose();

            // The true flag is passed here and in the other returned-to-Lua vectors, while nested
            // tables built for another table pass false and are disposed right after being stored.
            return CreateLuaRay(ray, true);
        }

        /// <summary>
        /// Extension function of Camera, project a 3D point onto the screen.
        /// </summary>
        /// <param name="_position">3D point in the form { x = 0.0, y = 0.0, z = 0.0 }</param>
        /// <returns>A screen position in the form { x = 0.0, y = 0.0 }</returns>
        public LuaTable CameraProject(LuaTable _self, LuaTable _position)
        {
            Camera camera = (Camera)_self["inner"];
            _self.Dispose();

            Vector3 position3d = UnpackLuaVector3(_position);
            // Identity is the world matrix because the input point is already in world space. Only
            // X and Y are kept, so the depth in Z is dropped and points behind the camera still
            // yield screen coordinates.
            Vector3 projectedPosition = camera.ActualCamera.Viewport.Project(position3d, camera.ActualCamera.ProjectionMatrix, camera.ActualCamera.ViewMatrix, Matrix.Identity);
            LuaTable position = Lua.NewTable();
            position["x"] = projectedPosition.X;
            position["y"] = projectedPosition.Y;

            return position;
        }

        #endregion

        #region ModelRenderer Functions

        /// <summary>
        /// Extension function of ModelRenderer, changes the animation played by the renderable.
        /// </summary>
        public void ModelRendererSetAnimation(LuaTable _self, LuaTable _anim)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            if(_anim != null)
            {
                // A nil animation argument clears the animation. Otherwise the wrapped animation
                // is taken from the table and disposed like the self table.
                ModelAnimation anim = (ModelAnimation)_anim["inner"];
                _anim.Dispose();
                modelRenderer.SetAnimation(anim);
            }
            else
                modelRenderer.SetAnimation(null);
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the model animation, or null if none is set.
        /// </summary>
        public LuaTable ModelRendererGetAnimation(LuaTable _self)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            ModelAnimation anim = modelRenderer.GetAnimation();
            // The existing Lua wrapper is returned from LuaAssets by id, so scripts get the same
            // table instance for an asset each time. A missing id would throw.
            if(anim!=null)
                return LuaAssets[anim.Id];
            return null;
        }

        /// <summary>
        /// Extension function of ModelRenderer, starts playing the current animation.
        /// </summary>
        public void ModelRendererStartAnimationPlayback(LuaTable _self, bool _bLoop = true)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            // Looping defaults to true when the script omits the argument.
            modelRenderer.StartAnimationPlayback(_bLoop);
        }

        /// <summary>
        /// Extension function of ModelRenderer, stops playing the current animation.
        /// </summary>
        public void ModelRendererStopAnimationPlayback(LuaTable _self)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            modelRenderer.StopAnimationPlayback();
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the play-back progress of the animation.
        /// </summary>
        public float ModelRendererGetAnimationTime(LuaTable _self)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            return modelRenderer.GetAnimationTime();
        }

        /// <summary>
        /// Extension function of ModelRenderer, sets the animation play-back progress.
        /// </summary>
        public void ModelRendererSetAnimationTime(LuaTable _self, float _fTime)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            modelRenderer.SetAnimationTime(_fTime);
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the duration of the current animation.
        /// </summary>
        public float ModelRendererGetAnimationDuration(LuaTable _self)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            return modelRenderer.GetAnimationDuration();
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets whether the animation is playing.
        /// </summary>
        public bool ModelRendererIsAnimationPlaying(LuaTable _self)
        {
            ModelRenderer modelRenderer = (ModelRenderer)_self["inner"];
            _self.Dispose();

            return modelRenderer.IsAnimationPlaying;
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the opacity of the model.
        /// </summary>
        public float ModelRendererGetOpacity(LuaTable _self)
        {
            ModelRenderer modelRenderer=(ModelRenderer)_self["inner"];
            _self.Dispose();

            return modelRenderer.Renderer.Opacity;
        }

        /// <summary>
        /// Extension function of ModelRenderer, sets the opacity of the model.
        /// </summary>
        public void ModelRendererSetOpacity(LuaTable _self, float _fOpacity)
        {
            ModelRenderer modelRenderer=(ModelRenderer)_self["inner"];
            _self.Dispose();

            modelRenderer.Renderer.Opacity=_fOpacity;
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the model rendered by the ModelRenderer.
        /// </summary>
        public LuaTable ModelRendererGetModel(LuaTable _self)
        {
            ModelRenderer modelRenderer=(ModelRenderer)_self["inner"];
            _self.Dispose();

            if(modelRenderer.Model!=null)
                return LuaAssets[modelRenderer.Model.Id];
            return null;
        }

        /// <summary>
        /// Extension function of ModelRenderer, gets the block transform information associated with the rendered model.
        /// </summary>
        /// <param name="_strBlockName">The name of the block whose transform we want to query.</param>
        /// <returns>
        /// An object containing the block's world space position, orientation, size, and scale: { position = {x=0.0,y=1.0,z=0.0}, orientation = { x = 0.0, y = 0.0, z = 0.0, w = 1.0 }, size = { x = 16.0, y = 16.0, z = 16.0 }, scale = { x = 1.0, y = 1.0, z = 1.0 } } </returns>
        public LuaTable ModelRendererGetBlockTransform(LuaTable _self, string _strBlockName)
        {
            ModelRenderer modelRenderer=(ModelRenderer)_self["inner"];
            _self.Dispose();

            // Only the first node with a matching name is used. If several blocks share a name,
            // the result depends on the dictionary's enumeration order.
            ModelNode blockNode=modelRenderer.Renderer.ModelNodeTree.NodesById.Values.FirstOrDefault((node) => node.Name==_strBlockName);
            if(blockNode==null)
                return null;

            // World space transform.
            Microsoft.Xna.Framework.Quaternion worldSpaceRotation=modelRenderer.GameObject.Transform.GetGlobalOrientation();
            // The block center is taken from the model node tree and then moved by the game
            // object's full global matrix, so the returned position includes the object's
            // translation, rotation and scale.
            Vector3 worldSpacePosition=Vector3.Transform(blockNode.GetGlobalBlockCenterPosition(), modelRenderer.GameObject.Transform.ComputeGlobalMatrix());
            // Quaternion product order matters: the object's orientation is applied on the left,
            // so the block's own orientation is expressed inside the object's frame before the
            // object rotation is added.
            Microsoft.Xna.Framework.Quaternion worldSpaceRotationFinal=worldSpaceRotation*blockNode.GetGlobalOrientation();

            LuaTable blockTransform=Lua.NewTable();
            // Each nested table is created, stored in the result, then disposed. Storing it in
            // blockTransform keeps the Lua-side table alive while the .NET handle is released.
            LuaTable vector3=CreateLuaVector3(worldSpacePosition, false);
            blockTransform["position"]=vector3;
            vector3.Dispose();

            LuaTable quaternion=CreateLuaQuaternion(worldSpaceRotationFinal, false);
            blockTransform["orientation"]=quaternion;
            quaternion.Dispose();

            // Size is the block's node size and is unaffected by either scale.
            LuaTable cubeSize=CreateLuaVector3(blockNode.Size.ToVector3(), false);
            blockTransform["size"]=cubeSize;
            cubeSize.Dispose();

            // Add scale.
            {
                // Scale is the block node's own scale only. The game object's scale reaches the
                // position through the global matrix but is not multiplied in here.
                LuaTable modelScale=CreateLuaVector3(blockNode.Scale, false);
                blockTransform["scale"]=modelScale;
                modelScale.Dispose();
            }

            return blockTransform;
        }

        /// <summary>
        /// Extension function of ModelRenderer, changes the model rendered by the ModelRenderer.
        /// </summary>
        /// <param name="_bClearAnimation">Whether to reset the animation and the playing state. Clearing the animation is strongly recommended when changing the model.</param>
        public void ModelRendererSetModel(LuaTable _self, LuaTable _model, bool _bClearAnimation = true)
        {
            ModelRenderer modelRenderer=(ModelRenderer)_self["inner"];
            _self.Dispose();

            if(_model!=null)
            {
                Model model=(Model)_model["inner"];
                _model.Dispose();

                modelRenderer.Model=model;
            }
            else
            {
                modelRenderer.Model=null;
                // Removing the model always clears the animation, whatever the caller passed, so
                // no animation is left bound to a renderer without a model.
                _bClearAnimation=true;
            }

            if(_bClearAnimation)
            {
                // Clearing the animation also restarts playback in looping mode, so a later
                // SetAnimation plays immediately without a separate start call.
                modelRenderer.SetAnimation(null);
                modelRenderer.StartAnimationPlayback(true);
            }
        }

        #endregion

        #region MapRenderer Functions

        /// <summary>
        /// Extension function of MapRenderer, gets the map rendered by the MapRenderer.
        /// </summary>
        public LuaTable MapRendererGetMap(LuaTable _self)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            if(mapRenderer.Map!=null)
                return LuaAssets[mapRenderer.Map.Id];
            return null;
        }

        /// <summary>
        /// Extension function of MapRenderer, changes the map rendered by the MapRenderer.
        /// </summary>
        /// <param name="_bReplaceTileSet">Whether to replace the tile set used to render the map with the one associated with it.</param>
        public void MapRendererSetMap(LuaTable _self, LuaTable _map, bool _bReplaceTileSet = true)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            // Set the map.
            Map map=null;
            if(_map!=null)
            {
                map=(Map)_map["inner"];
                _map.Dispose();
            }
            // The map is assigned before the tile set lookup. If the lookup throws, the renderer
            // keeps the new map together with its previous tile set.
            mapRenderer.Map=map;

            // Set the tile set.
            if(_bReplaceTileSet)
            {
                TileSet tileSet=null;
                // A null map skips the lookup and clears the tile set to null. A map whose tile
                // set id is absent from the game package raises an error instead.
                if(map!=null&&!GameInstance.Game.GamePackage.TryGetAsset(map.TileSetId, out tileSet))
                    throw new CraftStudioRuntimeException(String.Format("No such tile set in game package: {0}", map.TileSetId));
                mapRenderer.TileSet=tileSet;
            }
        }

        /// <summary>
        /// Gets the tile set used to render the blocks by the MapRenderer.
        /// </summary>
        public LuaTable MapRendererGetTileSet(LuaTable _self)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            if(mapRenderer.TileSet!=null)
                return LuaAssets[mapRenderer.TileSet.Id];
            return null;
        }

        /// <summary>
        /// Extension function of MapRenderer, changes the tile set used to render the blocks by the MapRenderer.
        /// </summary>
        public void MapRendererSetTileSet(LuaTable _self, LuaTable _tileSet)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            // Set the tile set.
            TileSet tileSet=null;
            if(_tileSet!=null)
            {
                tileSet=(TileSet)_tileSet["inner"];
                _tileSet.Dispose();
            }
            mapRenderer.TileSet=tileSet;
        }

        /// <summary>
        /// Extension function of MapRenderer, gets the chunk render distance from the center.
        /// </summary>
        public int MapRendererGetChunkRenderDistance(LuaTable _self)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            return mapRenderer.Renderer.ProximityCubeChunkDistance.X;
        }

        /// <summary>
        /// Extension function of MapRenderer, sets the chunk render distance from the center.
        /// </summary>
        public void MapRendererSetChunkRenderDistance(LuaTable _self, int _iChunkRenderDistance)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            // One integer sets all three axes of the distance, and the getter reads back only X.
            // For example, 4 becomes (4, 4, 4) and reads back as 4.
            mapRenderer.Renderer.ProximityCubeChunkDistance=new CraftStudioCommon.IntVector3(_iChunkRenderDistance);
        }

        /// <summary>
        /// Extension function of MapRenderer, gets the opacity of the map.
        /// </summary>
        public float MapRendererGetOpacity(LuaTable _self)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            return mapRenderer.Renderer.Opacity;
        }

        /// <summary>
        /// Extension function of MapRenderer, sets the opacity of the map.
        /// </summary>
        public void MapRendererSetOpacity(LuaTable _self, float _fOpacity)
        {
            MapRenderer mapRenderer=(MapRenderer)_self["inner"];
            _self.Dispose();

            mapRenderer.Renderer.Opacity=_fOpacity;
        }

        #endregion

        #region TextRenderer Functions

        /// <summary>
        /// Extension function of TextRenderer, gets the font used to render the text.
        /// </summary>
        public LuaTable TextRendererGetFont(LuaTable _self)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            if(textRenderer.Font==null)
                return null;
            if(textRenderer.Font!=null)
                return LuaAssets[textRenderer.Font.Id];
            return null;
        }

        /// <summary>
        /// Extension function of TextRenderer, sets the font used to render the text.
        /// </summary>
        public void TextRendererSetFont(LuaTable _self, LuaTable _font)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            // Set the font.
            Font font=null;
            if(_font!=null)
            {
                font=(Font)_font["inner"];
                _font.Dispose();
            }
            textRenderer.Font=font;
        }

        /// <summary>
        /// Extension function of TextRenderer, returns the text rendered by the text renderer.
        /// </summary>
        public string TextRendererGetText(LuaTable _self)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            return textRenderer.Renderer.Text;
        }

        /// <summary>
        /// Extension function of TextRenderer, changes the text rendered by the text renderer.
        /// </summary>
        public void TextRendererSetText(LuaTable _self, string _strText)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            textRenderer.Renderer.Text=_strText;
        }

        /// <summary>
        /// Extension function of TextRenderer, gets how the lines are aligned when rendering.
        /// </summary>
        public TextAlignment TextRendererGetAlignment(LuaTable _self)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            return textRenderer.Renderer.Alignment;
        }

        /// <summary>
        /// Extension function of TextRenderer, changes how the lines are aligned when rendering.
        /// </summary>
        public void TextRendererSetAlignment(LuaTable _self, TextAlignment _alignment)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            textRenderer.Renderer.Alignment=_alignment;
        }

        /// <summary>
        /// Extension function of TextRenderer, gets the opacity of the text rendered.
        /// </summary>
        public float TextRendererGetOpacity(LuaTable _self)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            return textRenderer.Renderer.Opacity;
        }

        /// <summary>
        /// Extension function of TextRenderer, sets the opacity of the text rendered.
        /// </summary>
        public void TextRendererSetOpacity(LuaTable _self, float _fOpacity)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            textRenderer.Renderer.Opacity=_fOpacity;
        }

        /// <summary>
        /// Extension function of TextRenderer, gets the width of the specified text using the same parameters as the renderer.
        /// </summary>
        /// <param name="_strText">Text from which to compute the width.</param>
        public float TextRendererGetTextWidth(LuaTable _self, string _strText = null)
        {
            TextRenderer textRenderer=(TextRenderer)_self["inner"];
            _self.Dispose();

            // The renderer's width is scaled by 0.0625, so a raw width of 160 is returned as 10. A
            // null text is passed through to the renderer unchanged.
            return textRenderer.Renderer.GetTextWidth(_strText)*0.0625f;
        }

        #endregion

        #region Physics Functions

        #region Static Functions

        /// <summary>
        /// Sets the physics world gravity to a new value.
        /// </summary>
        public void CSPhysicsSetGravity(LuaTable _luaGravity)
        {
            // This stores the value on the game instance and does not touch any body directly.
            GameInstance.PhysicsGravity = UnpackLuaVector3(_luaGravity);
        }

        /// <summary>
        /// Gets the physics world gravity.
        /// </summary>
        public LuaTable CSPhysicsGetGravity()
        {
            // A fresh table is built on every call, so editing it in Lua does not change the
            // gravity until it is passed back to the setter.
            return CreateLuaVector3(GameInstance.PhysicsGravity, true);
        }

        #endregion

        #region Dynamics Functions

        /// <summary>
        /// Extension function of Physics, sets the rigid-body type.
        /// </summary>
        public void PhysicsSetBodyType(LuaTable _self, CraftStudioCommon.ProjectData.Components.Physics.RigidBodyType _bodyType)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetBodyType(_bodyType);
        }

        /// <summary>
        /// Extension function of Physics, toggles whether the physics object's position is frozen on each axis.
        /// </summary>
        public void PhysicsSetFreezePosition(LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetFreezePosition(_bFreezeX, _bFreezeY, _bFreezeZ);
        }

        /// <summary>
        /// Extension function of Physics, toggles whether the physics object's rotation is frozen on each axis.
        /// </summary>
        public void PhysicsSetFreezeRotation(LuaTable _self, bool _bFreezeX, bool _bFreezeY, bool _bFreezeZ)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetFreezeRotation(_bFreezeX, _bFreezeY, _bFreezeZ);
        }

        /// <summary>
        /// Extension function of Physics, sets the mass of the rigid-body.
        /// </summary>
        public void PhysicsSetMass(LuaTable _self, float _fMass)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetMass(_fMass);
        }

        /// <summary>
        /// Extension function of Physics, gets the mass of the rigid-body.
        /// </summary>
        public float PhysicsGetMass(LuaTable _self)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            return physics.GetMass();
        }

        #region Setup As... Functions

        /// <summary>
        /// Extension function of Physics, sets this physics object as a box.
        /// </summary>
        /// <param name="_luaSize">Size of the box in the form { x = 0.0, y = 0.0, z = 0.0 }</param>
        public void PhysicsSetupAsBox(LuaTable _self, LuaTable _luaSize)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetupAsBox(UnpackLuaVector3(_luaSize));
        }

        /// <summary>
        /// Extension function of Physics, sets this physics object as a sphere.
        /// </summary>
        /// <param name="_fRadius">Radius of the sphere.</param>
        public void PhysicsSetupAsSphere(LuaTable _self, float _fRadius)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetupAsSphere(_fRadius);
        }

        /// <summary>
        /// Extension function of Physics, sets this physics object as a capsule primitive.
        /// </summary>
        /// <param name="_fRadius">Radius of the capsule's rounded ends.</param>
        /// <param name="_fHeight">Height of the capsule.</param>
        public void PhysicsSetupAsCapsule(LuaTable _self, float _fRadius, float _fHeight)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.SetupAsCapsule(_fRadius, _fHeight);
        }

        /// <summary>
        /// Extension function of Physics, sets this physics object as a map.
        /// </summary>
        /// <param name="_map">Map from which to compute the collision mesh.</param>
        /// <param name="_tileSet">Tile set to use to compute the collision mesh. Omitting this argument leads to using the Map.TileSetId.</param>
        public void PhysicsSetupAsMap(LuaTable _self, LuaTable _map, LuaTable _tileSet = null)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // Map.
            Map map = (Map)_map["inner"];
            // The map argument is required: a nil map fails on the index above before any tile set
            // is chosen.
            _map.Dispose();

            // Tile set.
            TileSet tileSet=null;
            // An explicit tile set wins over the one named by the map. The package lookup is only
            // done when the argument is omitted, and it throws if the id is unknown.
            if(_tileSet!=null) // First priority.
            {
                tileSet=(TileSet)_tileSet["inner"];
                _tileSet.Dispose();
            }
            else if(!GameInstance.Game.GamePackage.TryGetAsset(map.TileSetId, out tileSet)) // Second priority.
            {
                throw new CraftStudioRuntimeException(String.Format("No such tile set in game package: {0}", map.TileSetId));
            }

            physics.SetupAsMap(map, tileSet);
        }

        #endregion

        /// <summary>
        /// Apply a force to the physics object, optionally offset from its global position.
        /// </summary>
        /// <param name="_luaForce">The force in the form { x = 0.0, y = 0.0, z = 0.0 }.</param>
        /// <param name="_luaOffset">Offset vector from the center of the object in the form { x = 0.0, y = 0.0, z = 0.0 }. If this is null, the force is applied to the center of the object.</param>
        public void PhysicsApplyForce(LuaTable _self, LuaTable _luaForce, LuaTable _luaOffset = null)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // Apply force.
            Vector3 force = UnpackLuaVector3(_luaForce);
            // A nil offset means the force goes through the center, producing no torque.
            if(_luaOffset != null)
            {
                Vector3 offset = UnpackLuaVector3(_luaOffset);
                // The offset is relative to the body's center, not a world position. It is used by
                // the physics library to add torque along with the force.
                physics.Body.ApplyForce(force, offset);
            }
            else
                physics.Body.ApplyCentralForce(force);

            // The body is woken after every force, impulse, torque or velocity change. A sleeping
            // body would otherwise ignore the change until something else woke it.
            physics.Body.Activate();
        }

        /// <summary>
        /// Apply an impulse to the physics object, optionally offset from its global position.
        /// </summary>
        /// <param name="_luaImpulse">The impulse in the form { x = 0.0, y = 0.0, z = 0.0 }.</param>
        /// <param name="_luaOffset">Offset vector from the center of the object in the form { x = 0.0, y = 0.0, z = 0.0 }. If this is null, the impulse is applied to the center of the object.</param>
        public void PhysicsApplyImpulse(LuaTable _self, LuaTable _luaImpulse, LuaTable _luaOffset = null)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // Apply impulse.
            Vector3 impulse = UnpackLuaVector3(_luaImpulse);
            // With an offset the impulse also changes angular velocity. Without one, only the
            // linear velocity changes.
            if(_luaOffset != null)
            {
                Vector3 offset = UnpackLuaVector3(_luaOffset);
                physics.Body.ApplyImpulse(impulse, offset);
            }
            else
                physics.Body.ApplyCentralImpulse(impulse);

            physics.Body.Activate();
        }

        /// <summary>
        /// Apply a torque to the physics object, along an axis.
        /// </summary>
        public void PhysicsApplyTorque(LuaTable _self, LuaTable _luaForce)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 force = UnpackLuaVector3(_luaForce);
            // The vector is the torque itself: its direction is the axis and its length the
            // strength.
            physics.Body.ApplyTorque(force);

            physics.Body.Activate();
        }

        /// <summary>
        /// Apply a torque impulse to the physics object, along an axis.
        /// </summary>
        public void PhysicsApplyTorqueImpulse(LuaTable _self, LuaTable _luaImpulse)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 impulse = UnpackLuaVector3(_luaImpulse);
            physics.Body.ApplyTorqueImpulse(impulse);

            physics.Body.Activate();
        }

        /// <summary>
        /// Extension function of Physics, get a vector containing information about the direction the physics object is moving and at which speed.
        /// </summary>
        public LuaTable PhysicsGetLinearVelocity(LuaTable _self)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            return CreateLuaVector3(physics.Body.LinearVelocity, true);
        }

        /// <summary>
        /// Extension function of Physics, set the vector containing information about the direction the physics object is moving and at which speed.
        /// </summary>
        public void PhysicsSetLinearVelocity(LuaTable _self, LuaTable _luaVelocity)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // This replaces the velocity outright rather than adding to it. Forces applied earlier
            // in the same step still act afterwards.
            physics.Body.LinearVelocity = UnpackLuaVector3(_luaVelocity);
            physics.Body.Activate();
        }

        /// <summary>
        /// Extension function of Physics, get a vector containing information about the axis the physics object is rotating around and at which angular speed.
        /// </summary>
        public LuaTable PhysicsGetAngularVelocity(LuaTable _self)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            return CreateLuaVector3(physics.Body.AngularVelocity, true);
        }

        /// <summary>
        /// Extension function of Physics, set the vector containing information about the axis the physics object is rotating around and at which angular speed.
        /// </summary>
        public void PhysicsSetAngularVelocity(LuaTable _self, LuaTable _luaVelocity)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            physics.Body.AngularVelocity = UnpackLuaVector3(_luaVelocity);
            physics.Body.Activate();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global position of the physics object.
        /// </summary>
        public void PhysicsWarpPosition(LuaTable _self, LuaTable _luaPosition)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // The game object transform is moved first and the body is then warped to match it.
            // Reversing these steps would sync the body to the old transform.
            physics.GameObject.Transform.SetGlobalPosition(UnpackLuaVector3(_luaPosition));
            physics.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global position of the physics object using an offset from the current position.
        /// </summary>
        public void PhysicsOffsetPosition(LuaTable _self, LuaTable _luaOffset)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // The offset is in world axes, so (0, 0, 1) moves along global Z whatever the object's
            // orientation is.
            physics.GameObject.Transform.SetGlobalPosition(physics.GameObject.Transform.GetGlobalPosition() + UnpackLuaVector3(_luaOffset));
            physics.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global position of the physics object using an offset oriented by the current orientation.
        /// </summary>
        public void PhysicsOffsetPositionOriented(LuaTable _self, LuaTable _luaOffset)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // The offset is rotated by the current global orientation. For example, (0, 0, -1)
            // moves along the object's own forward axis.
            physics.GameObject.Transform.SetGlobalPosition(physics.GameObject.Transform.GetGlobalPosition() + Vector3.Transform(UnpackLuaVector3(_luaOffset), physics.GameObject.Transform.GetGlobalOrientation()));
            physics.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global orientation of the physics object from euler angles in degrees.
        /// </summary>
        public void PhysicsWarpEulerAngles(LuaTable _self, LuaTable _luaAngles)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vrot = UnpackLuaVector3(_luaAngles);
            physics.GameObject.Transform.SetGlobalOrientation(
                Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vrot.Y), MathHelper.ToRadians(vrot.X), MathHelper.ToRadians(vrot.Z)));
            physics.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global orientation of the physics object.
        /// </summary>
        public void PhysicsWarpOrientation(LuaTable _self, LuaTable _luaQuaternion)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            // The quaternion is passed through without normalisation, so non-unit input reaches
            // the transform as given.
            physics.GameObject.Transform.SetGlobalOrientation(UnpackLuaQuaternion(_luaQuaternion));
            physics.WarpToGameObjectTransform();
        }

        /// <summary>
        /// Extension function of Physics, overrides the global orientation of the physics object using an offset from the current orientation.
        /// </summary>
        public void PhysicsOffsetEulerAngles(LuaTable _self, LuaTable _luaAngles)
        {
            Physics physics = (Physics)_self["inner"];
            _self.Dispose();

            Vector3 vrot = UnpackLuaVector3(_luaAngles); // x = pitch, y = yaw, z = roll
            Quaternion rot = physics.GameObject.Transform.GetGlobalOrientation();
            // The new rotation is multiplied on the left, so it is applied after the current
            // orientation, in world axes rather than the object's local axes.
            rot = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(vrot.Y), MathHelper.ToRadians(vrot.X), MathHelper.ToRadians(vrot.Z)) * rot;
            physics.GameObject.Transform.SetGlobalOrientation(rot);
            physics.WarpToGameObjectTransform();
        }

        #endregion

        #endregion
    }
}
