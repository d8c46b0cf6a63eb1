/*
 * Defines the human Archer profession, which gives the model and avatar by sex and reports no work
 * pools and no default items. Its task comes from the faction's work pool, searched with
 * "default.faction" plus a patrol, guard or ballista pool for each matching preference the unit
 * has switched on. If the unit has no faction or no work is found, it falls back to a new
 * TaskArcher.
 */
using Timber_and_Stone.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone.Profession.Human
{
    class Archer : AProfession<HumanEntity>
    {
        public static List<string> workPools;
        static Archer()
        {
            List<string> lsit = new List<string>();
            lsit.Add("default.faction");

            workPools = lsit;
        }

        public Archer(HumanEntity unit, int exp) : base(unit, exp) { }

        public override Transform getModel(bool female)
        {
            return female ? AManager<AssetManager>.getInstance().humanArcherModel_F : AManager<AssetManager>.getInstance().humanArcherModel_M;
        }

        public override Texture2D getAvatar(bool female)
        {
            return female ? AManager<AssetManager>.getInstance().imageArcher_F : AManager<AssetManager>.getInstance().imageArcher_M;
        }
        public override string getProfessionName()
        {
            return "Archer";
        }
        public override Utility.ItemList GetDefaultItems()
        {
            return null;
        }
        public override List<string> getWorkPools()
        {
            return new List<string>();
        }

        public override ATask getProfessionTask()
        {
            if(unit.faction != null)
            {
                // Copied so that the per-unit additions never change the shared static list.
                List<string> cloneList = new List<string>(workPools);

                // With patrol and guard on, for example, the search uses default.faction,
                // vanilla.military.patrol and vanilla.military.guard.
                if(unit.preferences["preference.patrol"])
                    cloneList.Add("vanilla.military.patrol");
                if(unit.preferences["preference.guard"])
                    cloneList.Add("vanilla.military.guard");
                if(unit.preferences["preference.operatesiege"])
                    cloneList.Add("vanilla.military.ballista");

                AWorkTask work = unit.faction.getWorkPool().getWork(unit, cloneList.ToArray());
                if(work != null)
                {
                    work.unit = unit;
                    return work;
                }
            }

            return new TaskArcher(unit);
        }
    }
}
