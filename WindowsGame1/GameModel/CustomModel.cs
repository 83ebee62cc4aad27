/*
 * A container for mesh pieces, each holding a vertex count, vertex and index buffers, and the
 * effect used to draw it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace GameModel
{
    public class CustomModel
    {
        public List<ModelPart> modelParts = new List<ModelPart>();

        public class ModelPart
        {
            public int VertexCount;
            public VertexBuffer VertexBuffer;
            public IndexBuffer IndexBuffer;
            public Effect Effect;
        }
    }
}
