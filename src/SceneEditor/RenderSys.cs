using System;
namespace SceneEditor
{
    public class RenderSys
    {
    }
}
