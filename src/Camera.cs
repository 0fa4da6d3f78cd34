using Microsoft.Xna.Framework;

namespace Dice3D
{
    /// <summary>
    /// Kamera
    /// </summary>
    public class Camera : GameComponent
    {
        #region właściwości

        /// <summary>
        /// Macierz rzutu
        /// </summary>
        public Matrix Proj { get; set; }

        /// <summary>
        /// Macierz widoku
        /// </summary>
        public Matrix View { get; set; }

        /// <summary>
        /// Pozycja kamery
        /// </summary>
        public Vector3 Position { get; set; }

        #endregion

        #region konstruktor

        /// <summary>
        /// Konstruktor - delegacyjny
        /// </summary>
        public Camera(Game game) : base(game)
        {
            /// BPEU geometry is made by referring to meters instead of pixels as the unit of measure. 
            /// Therefore, it can be prudent to use larger camera distances.
            float cameraDistanceFromOrigin = 2000;
            // Near plane distance. The view width is scaled by near/distance so that at the
            // origin's depth one world unit covers one pixel: 800*0.1/2000 at a near plane of 0.1
            // spans 800 units at 2000.
            float initialScale = 0.1f;
            // The far plane lies just past the origin, so objects more than one unit behind it are
            // clipped.
            float farPlaneDistance = cameraDistanceFromOrigin + 1;

            ///macierz perspectywy
            Proj = Matrix.CreatePerspective(
            Game.GraphicsDevice.Viewport.Width * initialScale / cameraDistanceFromOrigin,
            Game.GraphicsDevice.Viewport.Height * initialScale / cameraDistanceFromOrigin,
            initialScale, farPlaneDistance);
            ///macierz widoku
            View = Matrix.CreateLookAt(new Vector3(0, 0, cameraDistanceFromOrigin), Vector3.Zero, Vector3.Up);
        }
        #endregion
    }
}
