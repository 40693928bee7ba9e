namespace CraftStudio.Render.Camera {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Represents a camera.
    /// </summary>
    public class Camera {
        /// <summary>
        /// These defaults are world units and feed both the projection and the fog distances below.
        /// </summary>
        public const float DefaultNearPlane = 0.1f;
        public const float DefaultFarPlane = 1000;

        #region Private properties

        private Matrix mProjectionMatrix;
        /// <summary>
        /// The matrices start dirty so the first read builds them; every setter that affects a
        /// matrix must set its flag.
        /// </summary>
        private bool mbIsProjectionMatrixDirty = true;
        private Viewport mViewport;

        private ProjectionMode mProjectionMode;
        private Matrix mCustomProjectionMatrix;
        private float mfFOV = MathHelper.PiOver4;
        private float mfOrthographicScale = 10f;

        private Matrix mViewMatrix;
        private bool mbIsViewMatrixDirty = true;
        private Vector3 mvPosition;
        private Quaternion mqOrientation = Quaternion.Identity;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the projection matrix.
        /// </summary>
        public Matrix ProjectionMatrix {
            get {
                if (this.mbIsProjectionMatrixDirty) {
                    this.UpdateProjectionMatrix();
                }

                return this.mProjectionMatrix;
            }
        }

        /// <summary>
        /// Gets or sets the projection mode.
        /// </summary>
        public ProjectionMode ProjectionMode {
            get {
                return this.mProjectionMode;
            }
            set {
                this.mProjectionMode = value;
                this.mbIsProjectionMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the field of view (in radian). Only relevant if the camera projection mode is Perspective.
        /// </summary>
        public float FOV {
            get {
                return this.mfFOV;
            }
            set {
                this.mfFOV = value;

                // Changing FOV in another mode leaves the cached matrix alone. Switching
                // ProjectionMode marks it dirty, so the new value still applies when the mode is
                // switched.
                if (this.mProjectionMode == ProjectionMode.Perspective)
                    this.mbIsProjectionMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the camera orthographic scale. Only relevant if the camera projection mode is Orthographic.
        /// </summary>
        public float OrthographicScale {
            get {
                return this.mfOrthographicScale;
            }
            set {
                this.mfOrthographicScale = value;

                if (this.mProjectionMode == ProjectionMode.Orthographic)
                    this.mbIsProjectionMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the viewport.
        /// </summary>
        public Viewport Viewport {
            get {
                return this.mViewport;
            }
            set {
                // Aspect ratio comes from the viewport, so resizing must rebuild the projection.
                this.mViewport = value;
                this.mbIsProjectionMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the camera custom projection matrix. Only relevant if the camera projection mode is Custom.
        /// </summary>
        public Matrix CustomProjectionMatrix {
            get {
                return this.mCustomProjectionMatrix;
            }
            set {
                this.mCustomProjectionMatrix = value;

                if (this.mProjectionMode == ProjectionMode.Custom)
                    this.mbIsProjectionMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        public Matrix ViewMatrix {
            get {
                if (this.mbIsViewMatrixDirty) {
                    this.UpdateViewMatrix();
                }

                return this.mViewMatrix;
            }
        }

        /// <summary>
        /// Gets or sets the camera position.
        /// </summary>
        public Vector3 Position {
            get {
                return this.mvPosition;
            }
            set {
                this.mvPosition = value;
                this.mbIsViewMatrixDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the camera orientation.
        /// </summary>
        public Quaternion Orientation {
            get {
                return this.mqOrientation;
            }
            set {
                this.mqOrientation = value;
                this.mbIsViewMatrixDirty = true;
            }
        }

        /// <summary>
        /// These are plain fields with no dirty flag, so changing them does not rebuild a
        /// projection matrix that has already been cached.
        /// </summary>
        public float NearPlane = DefaultNearPlane;
        public float FarPlane = DefaultFarPlane;

        public float FogMinDistance = DefaultFarPlane;
        public float FogMaxDistance = DefaultFarPlane;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Camera() { }

        /// <summary>
        /// Computes the ray corresponding to the position of a 2D point on the screen.
        /// </summary>
        /// <param name="_hitPoint" />
        /// <returns />
        public Ray ComputeScreenRay(Point _hitPoint) {
            // Depth 0 unprojects onto the near plane and depth 1 onto the far plane. With an
            // identity world matrix both points come out in world space.
            Vector3 v1 = new Vector3(_hitPoint.X, _hitPoint.Y, 0);
            Vector3 v2 = new Vector3(_hitPoint.X, _hitPoint.Y, 1);

            Vector3 nearSourcePoint, farSourcePoint, direction;

            nearSourcePoint = this.Viewport.Unproject(v1, this.ProjectionMatrix, this.ViewMatrix, Matrix.Identity);
            farSourcePoint = this.Viewport.Unproject(v2, this.ProjectionMatrix, this.ViewMatrix, Matrix.Identity);

            // The ray starts on the near plane rather than at Position, which also gives correct
            // rays in orthographic mode, where all rays are parallel.
            direction = farSourcePoint - nearSourcePoint;
            direction.Normalize();

            return new Ray(nearSourcePoint, direction);
        }

        /// <summary>
        /// Update the projection matrix based on the camera's current values.
        /// </summary>
        private void UpdateProjectionMatrix() {
            // The switch reads the properties, not the fields, but those getters return the fields
            // directly, so no recursion occurs.
            switch (this.ProjectionMode) {
                case ProjectionMode.Perspective:
                    this.mProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(this.FOV,
                                                                                 this.Viewport.AspectRatio,
                                                                                 this.NearPlane,
                                                                                 this.FarPlane);
                    break;
                case ProjectionMode.Orthographic:
                    // View-space points are shifted by -0.5/(scale*aspect) in X and +0.5/scale in
                    // Y before the orthographic projection. With scale 10 and aspect 2 that is
                    // (-0.025, 0.05). The projection then covers scale*aspect units across and
                    // scale units high.
                    this.mProjectionMatrix = Matrix.CreateTranslation(-.5f / (this.mfOrthographicScale * this.Viewport.AspectRatio), 
                                                                      .5f / this.mfOrthographicScale, 
                                                                      0) 
                                                                      * 
                                             Matrix.CreateOrthographic(this.mfOrthographicScale * this.Viewport.AspectRatio,
                                                                       this.mfOrthographicScale,
                                                                       this.NearPlane,
                                                                       this.FarPlane);
                    break;
                case ProjectionMode.Custom:
                    this.mProjectionMatrix = this.CustomProjectionMatrix;
                    break;
            }

            this.mbIsProjectionMatrixDirty = false;
        }

        /// <summary>
        /// Update the view matrix based on the camera's current values.
        /// </summary>
        private void UpdateViewMatrix() {
            // The view matrix is the inverse of the camera's world transform, rotation followed by
            // translation. It moves the world by -Position first, then applies the inverse
            // rotation.
            this.mViewMatrix = Matrix.CreateTranslation(-this.Position) * Matrix.Invert(Matrix.CreateFromQuaternion(this.Orientation));
            this.mbIsViewMatrixDirty = false;
        }
    }
}
