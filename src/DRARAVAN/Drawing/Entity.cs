using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A node of the scene graph: a local transform relative to its parent, children, and the
    /// states it is drawn with.
    /// </summary>
    public class Entity
    {
        public string Name;
        public bool Visible = true;
        public int DrawPriority;
        public BlendState BlendState = BlendState.Opaque;
        public DepthStencilState DepthStencilState = DepthStencilState.Default;
        public Vector3 LocalPosition = Vector3.Zero;
        public Quaternion LocalRotation = Quaternion.Identity;
        public Vector3 LocalScale = Vector3.One;
        private Entity _parent;
        private EntityCollection _children;

        public Entity()
        {
            _children = new EntityCollection(this);
        }

        public Entity Parent
        {
            get { return _parent; }
        }

        public EntityCollection Children
        {
            get { return _children; }
        }

        /// <summary>Scale, then rotation, then position; setting it decomposes the matrix.</summary>
        public Matrix LocalToParent
        {
            get { return Matrix.CreateScale(LocalScale) * Matrix.CreateFromQuaternion(LocalRotation) * Matrix.CreateTranslation(LocalPosition); }
            set { value.Decompose(out LocalScale, out LocalRotation, out LocalPosition); }
        }

        public Matrix LocalToWorld
        {
            get { return _parent == null ? LocalToParent : LocalToParent * _parent.LocalToWorld; }
        }

        public Matrix WorldToLocal
        {
            get { return Matrix.Invert(LocalToWorld); }
        }

        /// <summary>
        /// The root of the tree this entity is in, when that root is a Scene.
        /// </summary>
        public Scene Scene
        {
            get
            {
                Entity root = this;
                while (root._parent != null)
                    root = root._parent;
                return root as Scene;
            }
        }

        public void RemoveFromParent()
        {
            if (_parent != null)
                _parent.Children.Remove(this);
        }

        public void Update(GameTime gameTime)
        {
            OnUpdate(gameTime);
        }

        /// <summary>
        /// Updates the children; overrides call the base to keep them running.
        /// </summary>
        protected virtual void OnUpdate(GameTime gameTime)
        {
            for (int i = 0; i < _children.Count; i++)
                _children[i].Update(gameTime);
        }

        /// <summary>
        /// Draws this entity alone; the scene draws every visible entity in priority order.
        /// </summary>
        public virtual void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
        }

        public class EntityCollection : Collection<Entity>
        {
            private Entity _owner;

            public EntityCollection(Entity owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, Entity item)
            {
                item.RemoveFromParent();
                item._parent = _owner;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index]._parent = null;
                base.RemoveItem(index);
            }

            protected override void SetItem(int index, Entity item)
            {
                this[index]._parent = null;
                item._parent = _owner;
                base.SetItem(index, item);
            }

            protected override void ClearItems()
            {
                foreach (Entity e in this)
                    e._parent = null;
                base.ClearItems();
            }
        }
    }
}
