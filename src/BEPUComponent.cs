/*
 * Base drawable component that pairs a loaded XNA model with a BEPUphysics entity so the model is
 * drawn where the physics puts it. LoadModel fetches the model through the shared GameHelper model
 * cache and stores a bounding box scaled by initScale. Each Update rebuilds localWorld from
 * initScale and the entity's world transform. The draw helpers then multiply each mesh's bone
 * chain by localWorld. LoadModel must run before any draw helper, since all of them read
 * MainModel, and BEPUEntity must be set before the first Update.
 */
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using BEPUphysics.Entities;

namespace Dice3D
{
    /// <summary>
    /// Komponent gry który może sobie radzić z obiektami BEPUphysics.Entities
    /// Wystarczy wywiedziczyć
    /// </summary>
    public abstract class BEPUComponent : DrawableGameComponent
    {
        protected Vector3 initScale;    // inicjalny scala
        protected Vector3 initPosition; // inicjalny położenie

        /// <summary>
        /// Holds identity until the first Update, so drawing before then places the model at the
        /// origin with no scale.
        /// </summary>
        protected Matrix localWorld;    // lokalna macierz świata

        /// <summary>
        /// Główny model
        /// </summary>
        protected Model MainModel { get; set; }

        /// <summary>
        /// Bounds box
        /// </summary>
        protected BoundingBox BB { get; set; }

        /// <summary>
        /// Entity z BEPUphysics
        /// </summary>
        public Entity BEPUEntity { get; set; }

        #region konstruktor

        /// <summary>
        /// Konstruktor    
        /// </summary>
        /// <param name="modelInitScale">Inicjalna skala</param>
        protected BEPUComponent(Game game, Vector3 modelInitScale)
            : this(game, modelInitScale, Vector3.Zero)
        {
        }

        /// <summary>
        /// Konstruktor    
        /// </summary>
        /// <param name="modelInitScale">Inicjlana skala</param>
        /// <param name="modelInitPosition">Inicjalna pozycja</param>
        protected BEPUComponent(Game game, Vector3 modelInitScale, Vector3 modelInitPosition) : base(game)
        {
            MainModel = null;
            BEPUEntity = null;

            initScale = modelInitScale;
            initPosition = modelInitPosition;

            localWorld = Matrix.Identity;
        }

        #endregion

        #region załadowanie modelu

        /// <summary>
        /// Załadowanie modelu
        /// </summary>
        /// <param name="sceneName">nazwa do umieszczenia w słowniku</param>
        /// <param name="modelName">nazwa modelu</param>
        protected virtual void LoadModel(string sceneName, string modelName)
        {
            // The cache is keyed by sceneName, not modelName, so two components that share a
            // sceneName also share the first model loaded under it, even if they ask for different
            // model names.
            if (!GameHelper.Instance.Models.ContainsKey(sceneName))
            {
                MainModel = Game.Content.Load<Model>(modelName);
                GameHelper.Instance.Models.Add(sceneName, MainModel);
            }
            else
            {
                MainModel = GameHelper.Instance.Models[sceneName];
            }

            // GetModelBB throws on a null model, so the box is only computed when a model was
            // obtained.
            if (MainModel != null)
            {
                BB = GameHelper.Instance.GetModelBB(MainModel);
                // Scales the box corners per axis by initScale, so the box matches the scaled
                // model. For example, Min (-1,-2,-1) with scale (2,1,1) becomes (-2,-2,-1).
                BB = new BoundingBox(Vector3.Multiply(BB.Min, initScale), Vector3.Multiply(BB.Max, initScale));
            }
        }
        #endregion

        /// <summary>
        /// rekurencyjne zwracanie macierzy połączeń
        /// </summary>
        protected Matrix GetParentTransform(ModelBone mb)
        {
            // Walks up the parent chain until it reaches Root and multiplies in child-to-parent
            // order. For bone B under A under Root, the result is B.Transform * A.Transform *
            // Root.Transform.
            if (mb != MainModel.Root)
            {
                return mb.Transform * GetParentTransform(mb.Parent);
            }
            else
            {
                return mb.Transform;
            }
        }

        #region Draw

        /// <summary>
        /// Rysowanie modelu poprzez siatki
        /// </summary>
        protected void DrawModelViaMeshes(Model m, Matrix proj, Matrix view)
        {
            foreach (ModelMesh mm in MainModel.Meshes)
            {
                // Lighting is set on each effect, and its matrices too where it has them, before
                // mm.Draw, which renders with those same effects.
                foreach (Effect e in mm.Effects)
                {
                    IEffectMatrices m1 = e as IEffectMatrices;
                    if (m1 != null)
                    {
                        // XNA uses row vectors, so the bone chain is applied first, then the scale
                        // and the physics pose held in localWorld.
                        m1.World = GetParentTransform(mm.ParentBone) * localWorld;
                        m1.Projection = proj;
                        m1.View = view;
                    }

                    IEffectLights light = e as IEffectLights;
                    if(light !=null)
                    {
                        GameHelper.Instance.SetEffectLighting(light);
                    }
                }
                mm.Draw();
            }
        }

        /// <summary>
        /// Rysowanie przy użyciu VertexBuffer
        /// </summary>
        protected void DrawModelViaVertexBuffer(Matrix proj, Matrix view)
        {
            foreach (ModelMesh mm in MainModel.Meshes)
            {
                foreach (ModelMeshPart mmp in mm.MeshParts)
                {
                    IEffectMatrices m = mmp.Effect as IEffectMatrices;
                    if (m != null)
                    {
                        m.World = GetParentTransform(mm.ParentBone) * localWorld;
                        m.Projection = proj; 
                        m.View = view;
                    }
                    IEffectLights light = mmp.Effect as IEffectLights;
                    if (light != null)
                    {
                        GameHelper.Instance.SetEffectLighting(light);
                    }
                    // The part's VertexOffset is given to the device, so its indices count from
                    // the part's first vertex. That is why the base vertex and minimum index
                    // passed below are 0, with NumVertices as the range.
                    GraphicsDevice.SetVertexBuffer(mmp.VertexBuffer, mmp.VertexOffset);
                    GraphicsDevice.Indices = mmp.IndexBuffer;
                    // The part is drawn once for each pass of the effect's current technique.
                    foreach (EffectPass e in mmp.Effect.CurrentTechnique.Passes)
                    {
                        e.Apply();
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mmp.NumVertices, mmp.StartIndex, mmp.PrimitiveCount);
                    }
                }
            }
        }

        /// <summary>
        /// Rysowanie przy użyciu bufora i napisanego przedtem effectu
        /// </summary>
        protected void DrawModelViaVertexBuffer(Effect e, Matrix proj, Matrix view)
        {
            // One caller-supplied effect serves every part. Its world matrix is rewritten per part
            // before the passes are applied. No lighting is set here, so the caller configures
            // that on the effect.
            foreach (ModelMesh mm in MainModel.Meshes)
            {
                foreach (ModelMeshPart mmp in mm.MeshParts)
                {
                    IEffectMatrices m = e as IEffectMatrices;
                    if (m != null)
                    {
                        m.World = GetParentTransform(mm.ParentBone) * localWorld;
                        m.Projection = proj;
                        m.View = view;
                    }
                    GraphicsDevice.SetVertexBuffer(mmp.VertexBuffer, mmp.VertexOffset);
                    GraphicsDevice.Indices = mmp.IndexBuffer;
                    foreach (EffectPass p in e.CurrentTechnique.Passes)
                    {
                        p.Apply();
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mmp.NumVertices, mmp.StartIndex, mmp.PrimitiveCount);
                    }
                }
            }
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // Scale comes before the entity transform, so the model is scaled in its own frame and
            // then rotated and moved by the physics body.
            localWorld =
            Matrix.CreateScale(initScale) * BEPUEntity.WorldTransform;
            base.Update(gameTime);
        }
    }
}
