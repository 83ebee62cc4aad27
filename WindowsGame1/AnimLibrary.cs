// AnimLibrary and AnimLib are named in `using` lines only (GameBoard.cs, ArtManager.cs, Screens/Congratulations.cs
// and others); no type of theirs is used.
namespace AnimLibrary
{
}

namespace AnimLib
{
}

namespace PadCheckFunctions
{
}

namespace SceneEditor.Data
{
}
