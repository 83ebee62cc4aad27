using System;
namespace SceneEditor.Elements
{
    public class TimeLine
    {
    }
}
