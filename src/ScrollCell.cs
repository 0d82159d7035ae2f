#region

using UnityEngine;
using System.Collections.Generic;

#endregion

/**
 * A structure that represents a cell in a scroll
 */

public class ScrollCell
{
    #region Properties

    public float height
    {
        get { return size.y; }
    }

    public float width
    {
        get { return size.x; }
    }

    /// <summary>
    /// Unlike UIRect, the anchor is ignored here: position is the min corner and max adds the size.
    /// </summary>
    public float yMin
    {
        get { return position.y; }
    }

    public float yMax
    {
        get { return position.y + size.y; }
    }

    public float xMin
    {
        get { return position.x; }
    }

    public float xMax
    {
        get { return position.x + size.x; }
    }

    /// <summary>
    /// Corners as vectors. Example: position (10, 20) and size (100, 50) give Min (10, 20) and Max
    /// (110, 70).
    /// </summary>
    public Vector2 Min
    {
        get { return new Vector2(xMin, yMin); }
    }

    public Vector2 Max
    {
        get { return new Vector2(xMax, yMax); }
    }

    #endregion

    #region Instance variables

    /**
     * Index of this cell
     */
    public int index;

    /**
     * Where the anchor is set. Vector2(0.5f, 0.5f) is the center
     */
    public Vector2 anchor;

    /**
     * Position of the cell
     */
    public Vector2 position;

    /**
     * Size of the cell
     */
    public Vector2 size;

    /**
     * Header row index. These are indices corresponding to the
     * header prefabs.
     */
    public List<int> indices = new List<int>();

    //Instances holds the instance of the row from indices.
    public List<UIRowBase> instances = new List<UIRowBase>();

    /**
     * If true, current cell is the header and need to be
     * overlapped with other contents
     */
    public bool isHeader;

    #endregion
}
