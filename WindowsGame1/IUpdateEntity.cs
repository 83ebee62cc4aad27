
/*
 * A contract for objects that advance their state by a time step dt.
 */
namespace WindowsGame1
{
    interface IUpdateEntity
    {
        void Update(float dt);
    }
}
