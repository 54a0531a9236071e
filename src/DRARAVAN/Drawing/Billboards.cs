using System;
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
    /// Cards drawn each frame between Begin and End.
    /// </summary>
    public class BillboardBatch
    {
        public BillboardBatch(Game game, int capacity)
        {
            throw new NotImplementedException();
        }

        public void Begin(BillBoardMode mode)
        {
            throw new NotImplementedException();
        }

        public void DrawCard(Texture2D texture, Vector3 position, Vector3 up, Vector2 size, Color color)
        {
            throw new NotImplementedException();
        }

        public void End(GraphicsDevice device, Matrix world, Matrix view, Matrix projection)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A fixed set of cards, built once between BeginSet and EndSet, drawn as an entity.
    /// </summary>
    public class BillboardCloud : Entity
    {
        public BillboardCloud(Game game)
        {
            throw new NotImplementedException();
        }

        public void BeginSet(BillBoardMode mode)
        {
            throw new NotImplementedException();
        }

        public void DrawCard(Texture2D texture, Vector3 position, Vector3 up, Vector2 size, Color color)
        {
            throw new NotImplementedException();
        }

        public void EndSet(GraphicsDevice device)
        {
            throw new NotImplementedException();
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            throw new NotImplementedException();
        }
    }
}
