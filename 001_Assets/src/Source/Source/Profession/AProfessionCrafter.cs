/*
 * Adds nothing to AProfession<T>; it only passes the unit and experience to the base constructor.
 */
using Timber_and_Stone.Tasks;
using UnityEngine;

namespace Timber_and_Stone
{
    abstract class AProfessionCrafter<T> : AProfession<T> where T : APlayableEntity
    {
        public AProfessionCrafter(T unit, int experience) : base(unit, experience) { }
    }
}
