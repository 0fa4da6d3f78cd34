using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework;

namespace Dice3D
{
    #region Enumy

    /// <summary>
    /// Ekran widoku GUI
    /// </summary>
    public enum EFrame { F_GAME, F_MENU, F_SCORES, F_STATISTICS, F_INFO }

    #endregion
    /// <summary>
    /// Klasa wspomagająca posiada wszelkie narzędzia do obsługi modeli, tekstur, efektów i innych
    /// Singleton
    /// </summary>
    public sealed class GameHelper
    {
        #region Słowniki, czcionki, kamera, czas

        public Dictionary<string, Texture2D> Textures{ get; set; }

        public Dictionary<string, Model> Models { get; set; }

        public Dictionary<string, Effect> Effects { get; set; }

        public Dictionary<string, SoundEffect> Sounds { get; set; }

        #region Przydatne

        public SpriteFont GameFont { get; set; }

        public Camera CurrentCamera { get; set; }

        public Int64 GameTick { get; set; }

        #endregion

        #endregion

        #region Stałę

        /// <summary>
        /// Fixed RGB colors available to callers; alpha is implicitly opaque.
        /// </summary>
        static public Color WP7Magenta = new Color(0xFF, 0x00, 0x97);
        static public Color WP7Purple = new Color(0xA2, 0x00, 0xFF);
        static public Color WP7Lime = new Color(0x8C, 0xBF, 0x26);
        static public Color WP7Brown = new Color(0xA0, 0x50, 0x00);
        static public Color WP7Pink = new Color(0xE6, 0x71, 0xB8);
        static public Color WP7Orange = new Color(0xF0, 0x96, 0x09);
        static public Color WP7Blue = new Color(0x1B, 0xA1, 0xE2);
        static public Color WP7Red = new Color(0xE5, 0x14, 0x00);
        static public Color WP7Green = new Color(0x33, 0x99, 0x33);
        static public Color WP7Teal = new Color(0x00, 0xAB, 0xA9);

        #endregion

        #region Singleton

        private GameHelper()
        {
            Textures = new Dictionary<string, Texture2D>();
            Models = new Dictionary<string, Model>();
            Effects = new Dictionary<string, Effect>();
            Sounds = new Dictionary<string, SoundEffect>();

            GameFont = null;
            CurrentCamera = null;
        }

        private static volatile GameHelper instance = null;
        private static readonly Object threadSafetyLock = new Object();

        /// <summary>
        /// Właściwość umożliwiająca tworzenie i uzyskanie dostępu do obiektu singletona
        /// </summary>
        public static GameHelper Instance
        {
            get
            {
                // Double-checked lock: the outer test skips the lock once the instance exists, and
                // the inner test stops two threads from both creating it. Marking the field
                // volatile keeps a half-built object from being seen.
                if (instance == null)
                {
                    lock (threadSafetyLock)
                    {
                        if (instance == null)
                        {
                            instance = new GameHelper();
                        }
                    }
                }
                return instance;
            }
        }

        #endregion

        #region Metody / Funkcje pomocnicze

        /// <summary>
        /// Liczy największy promień sfery w mesh'u
        /// </summary>
        /// <param name="m">model</param>
        /// <returns></returns>
        public float GetMaxMeshRadius(Model m)
        {
            // A null model gives radius 0 instead of an exception.
            if (m == null)
            {
                return 0.0f;
            }
            float r = 0.0f;
            foreach (ModelMesh mm in m.Meshes)
            {
                if (mm.BoundingSphere.Radius > r)
                    r = mm.BoundingSphere.Radius;
            }
            return r;
        }

        /// <summary>
        /// Zwracanie boundingbox dla modelu
        /// </summary>
        /// <param name="m">model</param>
        /// <returns>bounding box</returns>
        public BoundingBox GetModelBB(Model m)
        {
            if (m == null)
            {
                // Unlike GetMaxMeshRadius, a null model throws here.
                throw new Exception("Model is null");
            }
            Vector3 max = new Vector3(float.MinValue);
            Vector3 min = new Vector3(float.MaxValue);

            foreach (ModelMesh mesh in m.Meshes)
            {
                Vector3 localMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                Vector3 localMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // Reads the part's own raw vertex bytes, from its vertex offset in the shared
                    // buffer, and takes the first 12 bytes of each vertex as X,Y,Z floats, so position
                    // must be the first element of the vertex declaration.
                    int stride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;

                    byte[] vertexData = new byte[stride * meshPart.NumVertices];
                    meshPart.VertexBuffer.GetData(meshPart.VertexOffset * stride, vertexData, 0, vertexData.Length, sizeof(byte));

                    Vector3 vertPos = new Vector3();
                    for (int i = 0; i < vertexData.Length; i += stride)
                    {

                        vertPos.X = BitConverter.ToSingle(vertexData, i + 0);
                        vertPos.Y = BitConverter.ToSingle(vertexData, i + 4);
                        vertPos.Z = BitConverter.ToSingle(vertexData, i + 8);

                        localMin = Vector3.Min(localMin, vertPos);
                        localMax = Vector3.Max(localMax, vertPos);
                    }
                }
                // Transforming only the two corners by the bone matrix is exact only without
                // rotation; the min/max swap below repairs mirrored axes.
                localMin = Vector3.Transform(localMin, mesh.ParentBone.Transform);
                localMax = Vector3.Transform(localMax, mesh.ParentBone.Transform);

                min = Vector3.Min(min, localMin);
                max = Vector3.Max(max, localMax);
            }

            min = Vector3.Transform(min, m.Root.Transform);
            max = Vector3.Transform(max, m.Root.Transform);

            // Negative scale or rotation in the root transform can leave min above max on some
            // axis, so each component is re-sorted.
            Vector3 realMin = new Vector3(Math.Min(min.X,max.X),Math.Min(min.Y,max.Y),Math.Min(min.Z,max.Z));
            Vector3 realMax = new Vector3(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));

            return new BoundingBox(realMin, realMax);
        }
        /// <summary>
        /// Ustawianie efektu dla modelu
        /// </summary>
        /// <param name="effect"></param>
        public void SetEffectLighting(IEffectLights effect)
        {
            effect.LightingEnabled = true;

            // Every lit effect gets the same dim ambient light plus one light shining along -Z,
            // toward the scene from the camera side; lights 1 and 2 are turned off.
            effect.AmbientLightColor = new Vector3(0.1f);

            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight1.Enabled = false;
            effect.DirectionalLight2.Enabled = false;

            effect.DirectionalLight0.DiffuseColor = new Vector3(0.8f, .8f, .8f);
            effect.DirectionalLight0.SpecularColor = new Vector3(0.2f, 0.2f, 0.2f);
            effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(0.0f, .0f, -1.0f));
        }

        #region Track Ball

        /// <summary>
        /// Mapowanie TrackBall'a na powierzchnie ekranu
        /// </summary>
        public Vector3 TrackBallMapping(Vector3 p, int width, int height)
        {
            Vector3 result = Vector3.Zero;

            ///X i Y są liczone od lewego dolnego rogu ekranu
            ///ale ekran byw od górnego lewego rogu więc
            ///wymagane jest obliczenie Y
            result.X = (2.0f * p.X - width) / width;
            // Screen Y grows downward, so it is flipped; both axes map into [-1,1]. For example,
            // in an 800-wide screen, x=600 maps to 0.5.
            result.Y = (height - 2.0f * p.Y) / height;
            result.Z = 0.0f;

            ///Dodatkowo obliczamy Z(zabezpieczenie wartości)
            float d = result.Length();
            // Clamps d so the square root below stays non-negative; the extra 0.001 keeps Z
            // slightly above zero at the rim, so the vector never lies flat.
            d = (d < 1.0f) ? d : 1.0f;

            result.Z = (float)Math.Sqrt(1.001f - d * d);
            result.Normalize();
            return result;
        }

        /// <summary>
        /// Zmiana quaternion'a do axis angle
        /// </summary>
        public void QuaternionToAxisAngle(Quaternion q, ref Vector3 v, ref float angle)
        {
            // Assumes a unit quaternion with W in [-1,1]; otherwise Acos returns NaN.
            double sa = Math.Acos(q.W);
            ///suma długości boków
            double sum = (float)Math.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z);
            ///jeżeli jest zerowa to znaczy że obrót nie będzie wykonany w ogóle
            if (FloatEqualityTest(0.0f, (float)sum, 0.0001f))
            {
                angle = 0.0f;

                v.X = 0.0f;
                v.Y = 0.0f;
                v.Z = 1.0f;
                return;
            }

            // The quaternion stores half the angle, so it is doubled; a W of 0 gives pi.
            angle = (float)(sa * 2.0);

            ///mapowanie punktów
            v.X = (float)(q.X / sum);
            v.Y = (float)(q.Y / sum);
            v.Z = (float)(q.Z / sum);

            /// normalizacja wektoru wejściowego
            v.Normalize();
        }

        /// <summary>
        /// używany do obliczenia kwaternionu rotacji dla niezależnych wektorów(obróconych)
        /// </summary>
        public Quaternion RotationArc(Vector3 from, Vector3 to)
        {
            Vector3 c = Vector3.Cross(from, to);
            float d = Vector3.Dot(from, to);
            // Assumes both vectors are unit length. s becomes 0 when they are opposite (d=-1), and
            // then the division gives infinities.
            float s = (float)Math.Sqrt((1.0f + d) * 2.0f);

            return new Quaternion(c.X / s, c.Y / s, c.Z / s, s / 2.0f);
        }
        ///funkcja sprawdzająca czy flota równa się val - epsilon i val + epsilon
        public bool FloatEqualityTest(float x, float val, float epsilon)
        {
            // Both bounds are exclusive, so x exactly at val plus or minus epsilon is not equal.
            return (val - epsilon < x && x < val + epsilon);
        }
        #endregion

        #endregion
    }
}
