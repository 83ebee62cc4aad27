/*
 * Scene object kinds; None, its only value, is also any unset field's default.
 */
using System;
namespace SceneEditor.Elements
{
    public enum ObjectType
    {
        None,
    }
}
