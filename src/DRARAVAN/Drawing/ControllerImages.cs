/*
 * Holds the textures for six controller buttons as static fields, read from the content project's
 * Buttons folder. They stay null until Load runs.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// The controller button pictures drawn beside on-screen hints.
    /// </summary>
    public static class ControllerImages
    {
        public static Texture2D A;
        public static Texture2D B;
        public static Texture2D X;
        public static Texture2D Y;
        public static Texture2D Start;
        public static Texture2D Back;

        /// <summary>
        /// Needs a working ContentManager, so it can only run once the graphics device exists.
        /// </summary>
        public static void Load(ContentManager content)
        {
            A = content.Load<Texture2D>("Buttons\\A");
            B = content.Load<Texture2D>("Buttons\\B");
            X = content.Load<Texture2D>("Buttons\\X");
            Y = content.Load<Texture2D>("Buttons\\Y");
            Start = content.Load<Texture2D>("Buttons\\Start");
            Back = content.Load<Texture2D>("Buttons\\Back");
        }
    }
}
