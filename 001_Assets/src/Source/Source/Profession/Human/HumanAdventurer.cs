/*
 * Defines the human Adventurer profession, which returns the adventurer model and avatar for the
 * requested sex and reports no work pools and no default items. Its task comes from the faction's
 * work pool, searched with the static pool list, which holds only "default.faction". A unit with
 * no faction, or one for which no work is available, gets no task.
 */
using Timber_and_Stone.Tasks;
using Timber_and_Stone.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Profession.Human
{
    class Adventurer : AProfession<HumanEntity>
    {
        public static List<string> workPools;
        static Adventurer()
        {
            List<string> lsit = new List<string>();
            lsit.Add("default.faction");

            workPools = lsit;
        }

        public Adventurer(HumanEntity unit, int exp) : base(unit, exp) {}

        public override Transform getModel(bool female)
        {
            return female ? AManager<AssetManager>.getInstance().humanAdventurerModel_F : AManager<AssetManager>.getInstance().humanAdventurerModel_M;
        }

        public override Texture2D getAvatar(bool female)
        {
            return female ? AManager<AssetManager>.getInstance().imageAdventurer_F : AManager<AssetManager>.getInstance().imageAdventurer_M;
        }
        public override List<string> getWorkPools()
        {
            return new List<string>();
        }
        public override string getProfessionName()
        {
            return "Adventurer";
        }

        public override ItemList GetDefaultItems()
        {
            return null;
        }

        public override ATask getProfessionTask()
        {
            if(unit.faction != null)
            {
                AWorkTask work = unit.faction.getWorkPool().getWork(unit, workPools.ToArray());
                if(work != null)
                {
                    // The work is bound to this unit before it is handed back as the task.
                    work.unit = unit;
                    return work;
                }
            }
            return null;
        }
    }
}
