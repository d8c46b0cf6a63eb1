using Timber_and_Stone.Tasks;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Timber_and_Stone
{
    /// <summary>
    /// Represents a generic profession.
    /// </summary>
    public abstract class AProfession : IComparable<AProfession>
    {
        /// <summary>
        /// Represents the maximum level a profession can have.
        /// </summary>
        public static readonly int maxLevel = 20;
        /// <summary>
        /// Represents the maximum amount of experience needed to reach the maximum level.
        /// </summary>
        public static readonly int maxExperience = LevelToExperience(maxLevel);

        /// <summary>
        /// Converts an experience value to level. It is the inverse of <see cref="LevelToExperience"/>.
        /// </summary>
        /// <param name="exp">The amount of experience.</param>
        /// <returns>The level which has the given amount of experience.</returns>
        public static double ExperienceToLevel(int exp)
        {
            // Negative experience maps to level 0, so the result is never negative.
            if (exp < 0)
                return 0;
            // Inverse of LevelToExperience, solving (75x² + 325x) / 2 = exp for x. For example,
            // exp 200 gives (sqrt(9025) - 65) / 30 = (95 - 65) / 30 = 1.
            return (System.Math.Sqrt(4225 + 24 * exp) - 65) / 30;
        }

        /// <summary>
        /// Converts an experience value to a whole level.
        /// </summary>
        /// <param name="exp">The amount of experience.</param>
        /// <returns>The level which has the given amount of experience.</returns>
        public static int ExperienceToLevelFloor(int exp)
        {
            // The boundary is exact: 474 experience gives level 1, and 475 gives sqrt(15625) =
            // 125, so (125 - 65) / 30 = 2.
            return (int)System.Math.Floor(ExperienceToLevel(exp));
        }

        /// <summary>
        /// Converts a level value to experience. The uses the following formula (75 * x * x + 325 * x) * 0.5. 
        /// </summary>
        /// <param name="level">The level want to convert to experience.</param>
        /// <returns>The experience needed for the given level.</returns>
        public static int LevelToExperience(double level)
        {
            if (level < 0)
                return 0;
            // The result is truncated to int. Level 1 needs 200, level 2 needs (300 + 650) / 2 =
            // 475, and maxLevel 20 needs 18250, which is maxExperience.
            return (int)((75 * level * level + 325 * level) * 0.5);
        }

        /// <summary>
        /// Get the currently stored experience value.
        /// </summary>
        public int currentXP { get; protected set; }

        /// <summary>
        /// Gets the profession's level.
        /// </summary>
        public int getLevel()
        {
            return level;
        }
        /// <summary>
        /// Get the percentage of current experience to the next level.
        /// </summary>
        public float PercentToNextLevel()
        {
            // Uses the thresholds cached by CalculateExperience. For example, 300 experience at
            // level 1 (200 to 475) gives 100 / 275, about 0.36.
            return ((float)currentXP - (float)currLevelXP) / ((float)nextLevelXP - (float)currLevelXP);
        }

        /// <summary>
        /// Sets the profession's level.
        /// </summary>
        /// <param name="level">The level.</param>
        public void setLevel(double level)
        {
            // Fractional levels give experience part way into a level; negative levels give 0.
            currentXP = LevelToExperience(level);
            // Refreshes the cached level and thresholds so getLevel and PercentToNextLevel match
            // the new experience.
            CalculateExperience();
        }
        /// <summary>
        /// Sets the profession's experience.
        /// </summary>
        /// <param name="experience">The experience gained.</param>
        public void setExperience(int experience)
        {
            if (experience < 0)
                experience = 0;
            currentXP = experience;
            CalculateExperience();
        }

        /// <summary>
        /// Adds experience to the profession.
        /// </summary>
        /// <param name="exp">Experience value to be added.</param>
        public abstract void AddExperience(int exp);
        /// <summary>
        /// Gets the 3D model from profession.
        /// </summary>
        /// <param name="female">True, if female model is needed.</param>
        public abstract Transform getModel(bool female);
        /// <summary>
        /// Gets the avatart from profession.
        /// </summary>
        /// <param name="female">True, if female avatar is needed.</param>
        public abstract Texture2D getAvatar(bool female);
        /// <summary>
        /// Gets the profession's name.
        /// </summary>
        public abstract string getProfessionName();
        /// <summary>
        /// Gets the work pools the profession can work on.
        /// </summary>
        public abstract List<string> getWorkPools();
        /// <summary>
        /// Gets the default items of the profession.
        /// </summary>
        public abstract Utility.ItemList GetDefaultItems();
        /// <summary>
        /// Gets the task of the profession.
        /// </summary>
        public virtual ATask getProfessionTask()
        {
            return null;
        }

        /// <summary>
        /// Derived from currentXP by CalculateExperience. They are stale after any change to
        /// currentXP that is not followed by that call.
        /// </summary>
        protected int level;
        protected int nextLevelXP;
        protected int currLevelXP;
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Timber_and_Stone.AProfession"/> class.
        /// </summary>
        /// <param name="experience">Experience.</param>
        public AProfession(int experience)
        {
            // The level caches stay at zero here. AProfession<T> fills them after assigning the
            // unit.
            currentXP = experience;
        }
        /// <summary>
        /// Calculates the experience to the next level.
        /// </summary>
        protected abstract void CalculateExperience();
        /// <summary>
        /// Orders professions by name. A null other sorts before this one.
        /// </summary>
        public int  CompareTo(AProfession other)
        {
            if (other == null)
                return 1;
            return getProfessionName().CompareTo(other.getProfessionName());
        }
        /// <summary>
        /// Gets the living entity.
        /// </summary>
        public abstract ALivingEntity getLivingEntity();
    }
    /// <summary>
    /// Represents a profession for playable entity.
    /// </summary>
    public abstract class AProfession<T> : AProfession where T : APlayableEntity
    {
        /// <summary>
        /// The unit.
        /// </summary>
        protected T unit;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Timber_and_Stone.AProfession`1"/> class.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="experience">The experience value.</param>
        public AProfession(T unit, int experience) : base(experience)
        {
            this.unit = unit;
            // Fills level and thresholds from the starting experience before the profession is
            // used.
            CalculateExperience();
        }

        /// <summary>
        /// Adds experience.
        /// </summary>
        /// <param name="exp">Experience value.</param>
        public override void AddExperience(int exp)
        {
            currentXP += exp;
            // Caps experience at maxExperience (18250), so level never exceeds maxLevel.
            if (currentXP > maxExperience)
                currentXP = maxExperience;
            // Recalculates only when experience leaves the cached band [currLevelXP, nextLevelXP),
            // which includes a drop from negative amounts. Several levels gained at once give one
            // message with the final level.
            if (currentXP >= nextLevelXP || currentXP < currLevelXP)
            {
                CalculateExperience();
                AManager<GUIManager>.getInstance().AddTextLine("Level Up! " + unit.unitName + " is now a Lv. " + level + " " + getProfessionName() + ".", unit.transform, false);
            }
        }

        protected override void CalculateExperience()
        {
            // Keeps currLevelXP <= currentXP < nextLevelXP. For example, 300 experience gives
            // level 1 with thresholds 200 and 475.
            level = ExperienceToLevelFloor(currentXP);

            nextLevelXP = LevelToExperience(level + 1);
            currLevelXP = LevelToExperience(level);
        }

        public override ALivingEntity getLivingEntity()
        {
            return unit;
        }
        /// <summary>
        /// Gets the unit.
        /// </summary>
        public T getUnit()
        {
            return unit;
        }
    }
}
