using System;
namespace SceneEditor.Elements
{
    public class Object
    {
    }
}
