/*
 * Distinguishes whether a node is an element or an attribute.
 */
using System;

namespace Utilities.Dynamics
{
    public enum NodeType
    {
        Element = 0,
        Attribute = 1,
    }
}
