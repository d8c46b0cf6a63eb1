/*
 * A hall area over a list of block coordinates: it paints them in the designation overlay, finds
 * where units can stand inside it and which outside road blocks touch it, and saves or loads
 * itself as one slash-separated line. StandingLocations, RandomLocations and LocationsCount all
 * treat the block above each coordinate as the spot and skip obstructed ones. RemoveHall undoes
 * the block flags and overlay that marking a hall leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Timber_and_Stone;
using Timber_and_Stone.Utility;

public class HallDesignation : ADesignation
{
    public override void AddCoordinate(Coordinate coord)
    {
        base.AddCoordinate(coord);
    }

    public void RemoveHall()
    {

        // Blocks also listed in roadCoords keep their isHall and isRoad flags; the overlay is
        // unset for every coordinate regardless.
        for (int i = 0; i < coordinates.Count; i++)
        {
            if (!AManager<DesignManager>.getInstance().roadCoords.Contains(coordinates[i]))
            {
                AManager<ChunkManager>
                    .getInstance()
                        .chunkArray[coordinates[i].chunk.x, coordinates[i].chunk.y, coordinates[i].chunk.z]
                            .blocks[coordinates[i].block.x, coordinates[i].block.y, coordinates[i].block.z]
                                .isHall = false;
            }
            if (!AManager<DesignManager>.getInstance().roadCoords.Contains(coordinates[i]))
            AManager<ChunkManager>
                .getInstance()
                    .chunkArray[coordinates[i].chunk.x, coordinates[i].chunk.y, coordinates[i].chunk.z]
                        .blocks[coordinates[i].block.x, coordinates[i].block.y, coordinates[i].block.z]
                            .isRoad = false;

            AManager<DesignationManager>.getInstance().Unset(coordinates[i]);
        }
    }
    /// <summary>
    /// Returns road blocks one step down from a cardinal neighbour of each standing spot, on the
    /// hall's own floor level, that lie outside the hall. The sets give fast lookups and merge a
    /// road touched by several spots into one entry; with no standing spots the result is empty.
    /// </summary>
    public HashSet<Coordinate> EntranceRoads()
    {
        var roads = new HashSet<Coordinate>(AManager<DesignManager>.getInstance().roadCoords);
        var coords = new HashSet<Coordinate>(coordinates);
        var access = new HashSet<Coordinate>();
        var cardinals = new Vector3i[] { Vector3i.forward, Vector3i.backward, Vector3i.left, Vector3i.right };


        foreach (var location in StandingLocations())
        {
            foreach (var cardinal in cardinals)
            {
                var loc = location + cardinal + Vector3i.down;

                if (!coords.Contains(loc) && roads.Contains(loc))
                    access.Add(loc);
            }
        }
        return access;
    }

    public IEnumerable<Coordinate> StandingLocations()
    {

        foreach (var location in coordinates)
        {
            var loc = location + Vector3i.up;

            // The enumeration is lazy, so obstruction is checked when the caller iterates, not
            // when this is called.
            if (AManager<ChunkManager>.getInstance().BlockObstructed(loc))
                continue;

            yield return loc;
        }
    }
    public IEnumerable<Coordinate> RandomLocations()
    {

        // Same filter as StandingLocations, in the order coordinates.Shuffle() yields.
        foreach (var location in coordinates.Shuffle())
        {
            var loc = location + Vector3i.up;

            if (AManager<ChunkManager>.getInstance().BlockObstructed(loc))
                continue;

            yield return loc;
        }
        yield break;
    }
    public int LocationsCount()
    {
        int count = 0;
        // for all available voxels...
        for (int i = 0; i < coordinates.Count; i++)
        {
            // Counts the same spots StandingLocations would yield, without an enumerator.
            if (!AManager<ChunkManager>.getInstance().BlockObstructed(coordinates[i] + Vector3i.up))
            {
                count++;
            }
        }

        return count;
    }
    public void InitHall()
    {
        foreach (Coordinate hc in coordinates)
        {
            AManager<DesignationManager>.getInstance().Set(hc, DesignationManager.HallColor);
        }
    }

    public string GetHallSaveLine()
    {
        string converted = "";
        // Layout: position x/y/z, scale x/y/z, count, then count block triples "x,y,z", then count
        // chunk triples, each ended by '/'. One coordinate gives
        // "px/py/pz/sx/sy/sz/1/bx,by,bz/cx,cy,cz/".
        converted += transform.position.x + "/" + transform.position.y + "/" + transform.position.z + "/";
        converted += transform.localScale.x + "/" + transform.localScale.y + "/" + transform.localScale.z + "/";

        converted += "" + coordinates.Count + "/";

        string chunks = "";

        for (int i = 0; i < coordinates.Count; i++)
        {

            converted += "" + coordinates[i].block.x + "," + coordinates[i].block.y + "," + coordinates[i].block.z + "/";
            chunks += "" + coordinates[i].chunk.x + "," + coordinates[i].chunk.y + "," + coordinates[i].chunk.z + "/";
        }


        converted += chunks;

        return converted;
    }

    public void LoadHallSaveLine(string line)
    {
        // Reads the layout GetHallSaveLine writes, pairing block i with chunk i by index; the
        // empty element after the final '/' is never read. Coordinates are appended to the
        // existing list without clearing it.
        string[] split = line.Split('/');

        transform.position = new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
        transform.localScale = new Vector3(float.Parse(split[3]), float.Parse(split[4]), float.Parse(split[5]));

        int count = int.Parse(split[6]);

        var blocks = new List<Vector3>();
        for (int i = 0; i < count; i++)
        {
            var n = split[7 + i].Split(',');
            blocks.Add(new Vector3(int.Parse(n[0]), int.Parse(n[1]), int.Parse(n[2])));
        }
        for (int i = 0; i < count; i++)
        {
            var n = split[7 + count + i].Split(',');
            coordinates.Add(Coordinate.FromChunkBlock(new Vector3(int.Parse(n[0]), int.Parse(n[1]), int.Parse(n[2])), blocks[i]));
        }
    }
}
