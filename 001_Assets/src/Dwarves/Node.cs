using UnityEngine;
using System;

public class Node : IComparable<Node>
{
    public Vector3 position;

    public bool closed;
    public bool open;

    public float hValue; //the straight-line distance to goal position
    public float gValue; //the accumulated 'cost' to travel from starting node to this node
    public float fValue; //f = H+g

    public Node parent;

    public Node() { }

    public int CompareTo(Node otherNode)
    {
        // A null node sorts before every node; otherwise nodes order by fValue, lowest first.
        if (otherNode == null)
            return 1;
        else
            return fValue.CompareTo(otherNode.fValue);
    }
}
