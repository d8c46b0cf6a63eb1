/*
 * Makes a unit run about four blocks directly away from a threat point, speaking a line that fits
 * its situation. A landing spot is found by casting down from the top of the world near that
 * point, then the unit walks there and pauses briefly. The spoken line comes from one of four
 * phrase sets, chosen by the unit's health or by counting nearby enemies and allies within sight
 * range.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Timber_and_Stone.Utility;

namespace Timber_and_Stone.Tasks {
    class TaskFlee : ATask {
        private string[] fleeRandom;
        private string[] fleeHealth;
        private string[] fleeBoss;
        private string[] fleeAmount;

        public Vector3 away{ get; private set;}
        public ALivingEntity unit { get; private set; }

        public TaskFlee(ALivingEntity unit, Vector3 away) {
            this.unit = unit;
            this.away = away;
            this.name = "Running for my life!";

            fleeRandom = new string[] { "Run!", "Retreat!", "Nope." };
            fleeHealth = new string[] { "My injuries are too great!", "I'm hurt!", "My wounds are dire!" };
            fleeBoss = new string[] { "I cannot defeat this enemy!", "This foe is beyond any of us!" };
            fleeAmount = new string[] { "There's too many of them!", "Our numbers are too few!" };
        }

        public override IEnumerable<ATask> task() {

            // Example: unit at (10,y,0) fleeing from (0,y,0) gives a direction of +x, so the spot
            // is (14, topHeight, 0) before the random offset.
            var v = unit.coordinate.world - away;
            v = 4f * v.normalized + unit.coordinate.world;
            v.y = AManager<WorldManager>.getInstance().topHeight;

            Vector3[] pickArray = null;
            // Up to ten casts are tried, each shifted randomly by up to 2 units in x and z; the
            // first hit is used.
            for (int i = 0; i < 10; ++i) {
                var offsetVec = new Vector3(UnityEngine.Random.Range(-2f, 2f), 0, UnityEngine.Random.Range(-2f, 2f));
                pickArray = AManager<ChunkManager>.getInstance().Pick(v + offsetVec, Vector3.down, false);
                if (pickArray != null) break;
            }
            // If every cast misses, the task ends without success and without speaking.
            if (pickArray == null) yield break;

            // The first element of the hit is moved up one so the target is the cell above the
            // surface that was hit.
            var target = Coordinate.FromChunkBlock(pickArray[0] + Vector3.up, pickArray[1]);
            // Stays a single empty string unless one of the branches below replaces it.
            string[] bubbleArray = new string[] { string.Empty };
            // Below a quarter of max health, e.g. under 25 of 100, health decides the line;
            // Random.Range(0, 4) on ints gives 0 to 3, so one time in four a generic line is used
            // instead.
            if (unit.hitpoints < (unit.maxHP) / 4f) {
                bubbleArray = UnityEngine.Random.Range(0, 4) == 1 ? fleeRandom : fleeHealth;
            }
            else {
                // Allies start at 1.
                int allies = 1;
                int enemies = 0;

                // Any living enemy with threat above 10 counts as a strong enemy.
                var strongEnemy = false;

                foreach (var collider in Physics.OverlapSphere(unit.transform.position, unit.sightRange)) {
                    Enemy enemy;
                    if (collider.OutComponent<Enemy>(out enemy) && enemy.isAlive()) {
                        enemies += 1;

                        if (enemy.GetThreat() > 10)
                            strongEnemy = true;
                    }

                    ALivingEntity entity;
                    if (collider.OutComponent<ALivingEntity>(out entity) && entity.faction == unit.faction && entity.isAlive()) {
                        allies += 1;
                    }

                    // The phrase set is recomputed after each collider, so it reflects the tallies
                    // after the last collider; more than allies + 2 enemies, e.g. 5 enemies
                    // against 2 allies, picks the numbers lines.
                    if (enemies > (allies + 2)) {
                        bubbleArray = UnityEngine.Random.Range(0, 4) == 1 ? fleeRandom : fleeAmount;
                    }
                    else if (strongEnemy) {
                        bubbleArray = UnityEngine.Random.Range(0, 4) == 1 ? fleeRandom : fleeBoss;
                    }
                    else {
                        bubbleArray = fleeRandom;
                    }
                }
            }

            unit.setBubble(bubbleArray.RandomElement());
            var path = new TaskSmartWalk(unit, start => new TaskGetPathToBlock(start, target, unit.collider));
            yield return path;
            // Success follows the walk alone; the one-second wait afterwards runs either way.
            completedSuccessfully = path.completedSuccessfully;

            yield return new TaskWait(1f);
        }

        public override void cleanup() {
            base.cleanup();
        }
    }
}
