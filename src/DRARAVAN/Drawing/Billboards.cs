using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public enum BillBoardMode
    {
        /// <summary>Cards stand upright and face the camera's forward direction.</summary>
        SheetFacingFront,
        /// <summary>Cards face the camera fully.</summary>
        FacingAll
    }

    /// <summary>
    /// Cards drawn each frame between Begin and End. A SheetFacingFront card stands on its
    /// position (bottom edge centred there); a FacingAll card is centred on it. Cards are
    /// alpha-tested so they occlude each other in any order, and alpha-blended unless the
    /// device's blend state is already other than opaque (additive particles).
    /// </summary>
    public class BillboardBatch
    {
        private struct Card
        {
            public Texture2D Texture;
            public Vector3 Position;
            public Vector3 Up;
            public Vector2 Size;
            public Color Color;
        }

        private List<Card> _cards;
        private BillBoardMode _mode;
        private VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[0];
        private short[] _indices = new short[0];
        private AlphaTestEffect _effect;

        public BillboardBatch(Game game, int capacity)
        {
            _cards = new List<Card>(capacity);
        }

        public void Begin(BillBoardMode mode)
        {
            _mode = mode;
            _cards.Clear();
        }

        public void DrawCard(Texture2D texture, Vector3 position, Vector3 up, Vector2 size, Color color)
        {
            Card card;
            card.Texture = texture;
            card.Position = position;
            card.Up = up;
            card.Size = size;
            card.Color = color;
            _cards.Add(card);
        }

        /// <summary>
        /// Draws the cards given since Begin, in the space of world, turned to this view.
        /// </summary>
        public void End(GraphicsDevice device, Matrix world, Matrix view, Matrix projection)
        {
            if (_cards.Count == 0)
                return;
            if (_effect == null)
                _effect = new AlphaTestEffect(device) { VertexColorEnabled = true, AlphaFunction = CompareFunction.Greater, ReferenceAlpha = 8 };
            if (_vertices.Length < _cards.Count * 4)
            {
                _vertices = new VertexPositionColorTexture[_cards.Count * 4];
                _indices = new short[_cards.Count * 6];
                for (int i = 0; i < _cards.Count; i++)
                {
                    for (int j = 0; j < 6; j++)
                        _indices[i * 6 + j] = (short)(i * 4 + (j < 3 ? j : (j - 1) % 4));
                }
            }

            // The camera's axes in the cards' space.
            Matrix worldView = world * view;
            Vector3 cameraRight = Vector3.Normalize(new Vector3(worldView.M11, worldView.M21, worldView.M31));
            Vector3 cameraUp = Vector3.Normalize(new Vector3(worldView.M12, worldView.M22, worldView.M32));
            for (int i = 0; i < _cards.Count; i++)
            {
                Card card = _cards[i];
                Vector3 right = cameraRight;
                Vector3 up = cameraUp;
                Vector3 bottom = card.Position;
                if (_mode == BillBoardMode.SheetFacingFront)
                {
                    up = Vector3.Normalize(card.Up);
                    right = Vector3.Normalize(cameraRight - up * Vector3.Dot(cameraRight, up));
                }
                else
                    bottom -= up * card.Size.Y / 2;

                right *= card.Size.X / 2;
                up *= card.Size.Y;
                _vertices[i * 4] = new VertexPositionColorTexture(bottom - right + up, card.Color, new Vector2(0, 0));
                _vertices[i * 4 + 1] = new VertexPositionColorTexture(bottom + right + up, card.Color, new Vector2(1, 0));
                _vertices[i * 4 + 2] = new VertexPositionColorTexture(bottom + right, card.Color, new Vector2(1, 1));
                _vertices[i * 4 + 3] = new VertexPositionColorTexture(bottom - right, card.Color, new Vector2(0, 1));
            }

            if (device.BlendState == BlendState.Opaque)
                device.BlendState = BlendState.AlphaBlend;
            device.SamplerStates[0] = SamplerState.LinearClamp;
            _effect.World = world;
            _effect.View = view;
            _effect.Projection = projection;
            for (int start = 0, end; start < _cards.Count; start = end)
            {
                Texture2D texture = _cards[start].Texture;
                end = start + 1;
                while (end < _cards.Count && _cards[end].Texture == texture)
                    end++;
                _effect.Texture = texture;
                _effect.CurrentTechnique.Passes[0].Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, start * 4, (end - start) * 4, _indices, 0, (end - start) * 2);
            }
        }
    }

    /// <summary>
    /// A fixed set of cards, built once between BeginSet and EndSet, drawn as an entity.
    /// </summary>
    public class BillboardCloud : Entity
    {
        private BillboardBatch _batch;

        public BillboardCloud(Game game)
        {
            _batch = new BillboardBatch(game, 16);
        }

        public void BeginSet(BillBoardMode mode)
        {
            _batch.Begin(mode);
        }

        public void DrawCard(Texture2D texture, Vector3 position, Vector3 up, Vector2 size, Color color)
        {
            _batch.DrawCard(texture, position, up, size, color);
        }

        /// <summary>Closes the set; the cards are turned to the view each time it is drawn.</summary>
        public void EndSet(GraphicsDevice device)
        {
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            _batch.End(device, LocalToWorld, view, projection);
        }
    }
}
