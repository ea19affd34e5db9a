/*
 * Declares an empty class with a do-nothing constructor and no state.
 */
namespace DraneTra
{
    class Core
    {
        public Core()
        {
        }
    }
}
