// Stand-in for Microsoft.Xna.Framework.Net, which MonoGame does not have. The code only names it in `using` lines.
namespace Microsoft.Xna.Framework.Net
{
}
